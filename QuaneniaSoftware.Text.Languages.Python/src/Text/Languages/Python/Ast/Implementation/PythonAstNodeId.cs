namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Internal;
	using System;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using System.Linq;
	using System.Reflection;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System.ComponentModel;
	
	/// <summary>Lists all the Python AST node ids.</summary>
	[GeneratedCode("LanguageDesigner","25.1.1.0")]
	public class PythonAstNodeId : AstNodeIdProviderBase
	{
		/// <summary>Argument</summary>
		[Description("Argument")]
		public const int Argument = 14001;
		
		/// <summary>Assert statement</summary>
		[Description("Assert statement")]
		public const int AssertStatement = 14002;
		
		/// <summary>Assignment statement</summary>
		[Description("Assignment statement")]
		public const int AssignmentStatement = 14003;
		
		/// <summary>Attribute reference expression</summary>
		[Description("Attribute reference expression")]
		public const int AttributeReferenceExpression = 14004;
		
		/// <summary>Await expression</summary>
		[Description("Await expression")]
		public const int AwaitExpression = 14005;
		
		/// <summary>Binary operator expression</summary>
		[Description("Binary operator expression")]
		public const int BinaryOperatorExpression = 14006;
		
		/// <summary>Block statement</summary>
		[Description("Block statement")]
		public const int BlockStatement = 14007;
		
		/// <summary>Bound name</summary>
		[Description("Bound name")]
		public const int BoundName = 14008;
		
		/// <summary>Break statement</summary>
		[Description("Break statement")]
		public const int BreakStatement = 14009;
		
		/// <summary>Capture pattern</summary>
		[Description("Capture pattern")]
		public const int CapturePattern = 14010;
		
		/// <summary>Case block</summary>
		[Description("Case block")]
		public const int CaseBlock = 14011;
		
		/// <summary>Class declaration</summary>
		[Description("Class declaration")]
		public const int ClassDeclaration = 14012;
		
		/// <summary>Class pattern</summary>
		[Description("Class pattern")]
		public const int ClassPattern = 14013;
		
		/// <summary>Compilation unit</summary>
		[Description("Compilation unit")]
		public const int CompilationUnit = 14000;
		
		/// <summary>Comprehension clause base</summary>
		[Description("Comprehension clause base")]
		public const int ComprehensionClauseBase = 14014;
		
		/// <summary>Comprehension expression</summary>
		[Description("Comprehension expression")]
		public const int ComprehensionExpression = 14015;
		
		/// <summary>Comprehension for</summary>
		[Description("Comprehension for")]
		public const int ComprehensionFor = 14016;
		
		/// <summary>Comprehension if</summary>
		[Description("Comprehension if")]
		public const int ComprehensionIf = 14017;
		
		/// <summary>Conditional expression</summary>
		[Description("Conditional expression")]
		public const int ConditionalExpression = 14018;
		
		/// <summary>Continue statement</summary>
		[Description("Continue statement")]
		public const int ContinueStatement = 14019;
		
		/// <summary>Declaration base</summary>
		[Description("Declaration base")]
		public const int DeclarationBase = 14020;
		
		/// <summary>Decorator</summary>
		[Description("Decorator")]
		public const int Decorator = 14021;
		
		/// <summary>Delete statement</summary>
		[Description("Delete statement")]
		public const int DeleteStatement = 14022;
		
		/// <summary>Dictionary expression</summary>
		[Description("Dictionary expression")]
		public const int DictionaryExpression = 14023;
		
		/// <summary>Ellipsis</summary>
		[Description("Ellipsis")]
		public const int Ellipsis = 14024;
		
		/// <summary>Execute statement</summary>
		[Description("Execute statement")]
		public const int ExecuteStatement = 14025;
		
		/// <summary>Expression</summary>
		[Description("Expression")]
		public const int Expression = 14026;
		
		/// <summary>Expression statement</summary>
		[Description("Expression statement")]
		public const int ExpressionStatement = 14027;
		
		/// <summary>For statement</summary>
		[Description("For statement")]
		public const int ForStatement = 14028;
		
		/// <summary>From import statement</summary>
		[Description("From import statement")]
		public const int FromImportStatement = 14029;
		
		/// <summary>Function declaration</summary>
		[Description("Function declaration")]
		public const int FunctionDeclaration = 14030;
		
		/// <summary>Generator expression</summary>
		[Description("Generator expression")]
		public const int GeneratorExpression = 14031;
		
		/// <summary>Global statement</summary>
		[Description("Global statement")]
		public const int GlobalStatement = 14032;
		
		/// <summary>Group pattern</summary>
		[Description("Group pattern")]
		public const int GroupPattern = 14033;
		
		/// <summary>If statement</summary>
		[Description("If statement")]
		public const int IfStatement = 14034;
		
		/// <summary>If statement condition</summary>
		[Description("If statement condition")]
		public const int IfStatementCondition = 14035;
		
		/// <summary>Import statement</summary>
		[Description("Import statement")]
		public const int ImportStatement = 14036;
		
		/// <summary>Invocation expression</summary>
		[Description("Invocation expression")]
		public const int InvocationExpression = 14037;
		
		/// <summary>Key value expression</summary>
		[Description("Key value expression")]
		public const int KeyValueExpression = 14038;
		
		/// <summary>Key value pattern</summary>
		[Description("Key value pattern")]
		public const int KeyValuePattern = 14039;
		
		/// <summary>Keyword pattern</summary>
		[Description("Keyword pattern")]
		public const int KeywordPattern = 14040;
		
		/// <summary>Lambda expression</summary>
		[Description("Lambda expression")]
		public const int LambdaExpression = 14041;
		
		/// <summary>List expression</summary>
		[Description("List expression")]
		public const int ListExpression = 14042;
		
		/// <summary>Literal expression</summary>
		[Description("Literal expression")]
		public const int LiteralExpression = 14043;
		
		/// <summary>Literal pattern</summary>
		[Description("Literal pattern")]
		public const int LiteralPattern = 14044;
		
		/// <summary>Mapping pattern</summary>
		[Description("Mapping pattern")]
		public const int MappingPattern = 14045;
		
		/// <summary>Match statement</summary>
		[Description("Match statement")]
		public const int MatchStatement = 14046;
		
		/// <summary>Non local statement</summary>
		[Description("Non local statement")]
		public const int NonLocalStatement = 14047;
		
		/// <summary>Parameter</summary>
		[Description("Parameter")]
		public const int Parameter = 14048;
		
		/// <summary>Parenthesized expression</summary>
		[Description("Parenthesized expression")]
		public const int ParenthesizedExpression = 14049;
		
		/// <summary>Pass statement</summary>
		[Description("Pass statement")]
		public const int PassStatement = 14050;
		
		/// <summary>Pattern</summary>
		[Description("Pattern")]
		public const int Pattern = 14051;
		
		/// <summary>Pattern capture target</summary>
		[Description("Pattern capture target")]
		public const int PatternCaptureTarget = 14052;
		
		/// <summary>Pattern set</summary>
		[Description("Pattern set")]
		public const int PatternSet = 14053;
		
		/// <summary>Print statement</summary>
		[Description("Print statement")]
		public const int PrintStatement = 14054;
		
		/// <summary>Raise statement</summary>
		[Description("Raise statement")]
		public const int RaiseStatement = 14055;
		
		/// <summary>Return statement</summary>
		[Description("Return statement")]
		public const int ReturnStatement = 14056;
		
		/// <summary>Sequence pattern</summary>
		[Description("Sequence pattern")]
		public const int SequencePattern = 14057;
		
		/// <summary>Set expression</summary>
		[Description("Set expression")]
		public const int SetExpression = 14058;
		
		/// <summary>Simple name</summary>
		[Description("Simple name")]
		public const int SimpleName = 14059;
		
		/// <summary>Slice expression</summary>
		[Description("Slice expression")]
		public const int SliceExpression = 14060;
		
		/// <summary>Slice item</summary>
		[Description("Slice item")]
		public const int SliceItem = 14061;
		
		/// <summary>Star expression</summary>
		[Description("Star expression")]
		public const int StarExpression = 14062;
		
		/// <summary>Star pattern</summary>
		[Description("Star pattern")]
		public const int StarPattern = 14063;
		
		/// <summary>Statement</summary>
		[Description("Statement")]
		public const int Statement = 14064;
		
		/// <summary>String conversion expression</summary>
		[Description("String conversion expression")]
		public const int StringConversionExpression = 14065;
		
		/// <summary>Subscription expression</summary>
		[Description("Subscription expression")]
		public const int SubscriptionExpression = 14066;
		
		/// <summary>Try statement</summary>
		[Description("Try statement")]
		public const int TryStatement = 14067;
		
		/// <summary>Try statement except clause</summary>
		[Description("Try statement except clause")]
		public const int TryStatementExceptClause = 14068;
		
		/// <summary>Tuple expression</summary>
		[Description("Tuple expression")]
		public const int TupleExpression = 14069;
		
		/// <summary>Type annotation expression</summary>
		[Description("Type annotation expression")]
		public const int TypeAnnotationExpression = 14070;
		
		/// <summary>Unary operator expression</summary>
		[Description("Unary operator expression")]
		public const int UnaryOperatorExpression = 14071;
		
		/// <summary>Value pattern</summary>
		[Description("Value pattern")]
		public const int ValuePattern = 14072;
		
		/// <summary>While statement</summary>
		[Description("While statement")]
		public const int WhileStatement = 14073;
		
		/// <summary>Wildcard pattern</summary>
		[Description("Wildcard pattern")]
		public const int WildcardPattern = 14074;
		
		/// <summary>With statement</summary>
		[Description("With statement")]
		public const int WithStatement = 14075;
		
		/// <summary>Yield expression</summary>
		[Description("Yield expression")]
		public const int YieldExpression = 14076;

		/// <summary>Gets the minimum id supported by the provider; otherwise, <c>AstNodeId.Invalid</c> if no ids are supported.</summary>
		public override int MinId	=> PythonAstNodeId.CompilationUnit;
		
		/// <summary>Gets the maximum id supported by the provider; otherwise, <c>AstNodeId.Invalid</c> if no ids are supported.</summary>
		public override int MaxId	=> PythonAstNodeId.YieldExpression;


		/// <summary>Determines whether the specified id is supported by the provider.</summary>
		/// <param name="id">The id to check.</param>
		/// <returns>
		///   <see langword="true" /> if the specified id is supported by the provider; otherwise, <see langword="false" />.
		/// </returns>
		public override bool ContainsId(int id)
		{
			return id >= this.MinId && id <= this.MaxId;
		}

		/// <summary>Returns the description for a given id.</summary>
		/// <param name="id">The value for which a description string should be returned.</param>
		/// <returns>A description string, or <b>null</b> if one cannot be determined.</returns>
		public override string GetDescription(int id)
		{
			FieldInfo[] fieldItems = typeof(PythonAstNodeId).GetFields(BindingFlags.Public | BindingFlags.Static);
			if (fieldItems != null) {
				for (int index = 0; index < fieldItems.Length; index ++) {
					FieldInfo fieldItem = fieldItems[index];
					if (id.Equals(fieldItem.GetValue(null))) {
						DescriptionAttribute descriptionAttribute = (DescriptionAttribute)fieldItem.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
						return descriptionAttribute != null ? descriptionAttribute.Description : fieldItem.Name;
					}
				}
			}
			return null;
		}

		/// <summary>Returns the key for a given id.</summary>
		/// <param name="id">The value for which a key string should be returned.</param>
		/// <returns>A key string, or <b>null</b> if one cannot be determined.</returns>
		public override string GetKey(int id)
		{
			FieldInfo[] fieldItems = typeof(PythonAstNodeId).GetFields(BindingFlags.Public | BindingFlags.Static);
			if (fieldItems != null) {
				for (int index = 0; index < fieldItems.Length; index ++) {
					FieldInfo fieldItem = fieldItems[index];
					if (id.Equals(fieldItem.GetValue(null))) {
						return fieldItem.Name;
					}
				}
			}
			return null;
		}
	}
}
