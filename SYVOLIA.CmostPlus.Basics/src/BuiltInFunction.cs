/*
 * Pairs a function name with its syntax text, and ToString returns the syntax, so a list of these
 * objects shows each call form.
 */
namespace SYVOLIA.CmostPlus.Basics
{
    public class BuiltInFunction
    {
        public string Name { get; set; }
        public string Syntax { get; set; }

        public BuiltInFunction(string name, string syntax)
        {
            Name = name;
            Syntax = syntax;
        }

        public override string ToString()
        {
            return Syntax;
        }
    }
}
