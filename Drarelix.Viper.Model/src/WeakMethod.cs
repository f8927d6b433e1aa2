/*
 * Names a method by its assembly, class and method name strings.
 */
namespace Drarelix.Viper.Model;

public record WeakMethod(string AssemblyName, string ClassName, string MethodName);
