namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{

	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Provides access to the registered lexical state identifiers.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.1.602.0")]
	public class PythonLexicalStateId : QuaneniaSoftware.Text.Lexing.Implementation.LexicalStateIdProviderBase
	{
		
		/// <summary>
		/// The <c>Default</c> lexical state.
		/// </summary>
		[Description("Default")]
		public const int Default = 14000;

		/// <summary>
		/// Gets the minimum id value.
		/// </summary>
		/// <value>
		/// The minimum id value.
		/// </value>
		public override int MinId
		{
			get
			{
				return Default;
			}
		}

		/// <summary>
		/// Gets the maximum id value.
		/// </summary>
		/// <value>
		/// The maximum id value.
		/// </value>
		public override int MaxId
		{
			get
			{
				return Default;
			}
		}

		/// <summary>
		/// Returns a value indicating if the provider contains an id with the specified value.
		/// </summary>
		/// <param name="id">The integer value of the id to check.</param>
		/// <returns>
		/// <see langword="true"/> if the provider contains the specified id; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool ContainsId(int id)
		{
			return (id >= this.MinId) && (id <= this.MaxId);
		}

		/// <summary>
		/// Gets all registered lexical state identifier field information.
		/// </summary>
		/// <returns>
		/// An enumerable collection of all registered lexical state identifier field information.
		/// </returns>
		private static System.Reflection.FieldInfo[] GetFields()
		{
			return typeof(PythonLexicalStateId).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
		}

		/// <summary>
		/// Gets the description of a lexical state matching the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the lexical state to retrieve.</param>
		/// <returns>
		/// The description corresponding to the specified identifier.
		/// </returns>
		/// <remarks>
		/// Returns <see langword="null"/> if no lexical states match the specified identifier.
		/// </remarks>
		public override string GetDescription(int id)
		{
			var fields = GetFields();
			for (var i = 0; i < fields.Length; i++)
			{
				var fieldInfo = fields[i];
				if (id.Equals(fieldInfo.GetValue(null)))
				{
					var descriptionAttribute = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
					return descriptionAttribute != null ? ((DescriptionAttribute)descriptionAttribute).Description : fieldInfo.Name;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the key of a lexical state matching the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the lexical state to retrieve.</param>
		/// <returns>
		/// The key corresponding to the specified identifier.
		/// </returns>
		/// <remarks>
		/// Returns <see langword="null"/> if no lexical states match the specified identifier.
		/// </remarks>
		public override string GetKey(int id)
		{
			var fields = GetFields();
			for (var i = 0; i < fields.Length; i++)
			{
				var fieldInfo = fields[i];
				if (id.Equals(fieldInfo.GetValue(null)))
					return fieldInfo.Name;
			}
			return null;
		}
	}
}
