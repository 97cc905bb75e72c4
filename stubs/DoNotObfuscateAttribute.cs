// Stand-in for the obfuscator's DoNotObfuscate attribute (SmartAssembly), which no package
// registry serves. It marks a type whose names must stay readable and does nothing else.
namespace SmartAssembly.SmartExceptionsCore
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class DoNotObfuscateAttribute : System.Attribute
    {
    }
}
