using System;
using System.ComponentModel;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// Lists the formula languages for the UI without CmostExpression, which is kept only for
    /// stored settings.
    /// </summary>
    public class FormulaLanguagesConverter : EnumConverter
    {
        public FormulaLanguagesConverter(Type type) : base(type)
        {
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(base.GetStandardValues(context).Cast<FormulaLanguages>()
                .Where(lan => lan != FormulaLanguages.CmostExpression).ToArray());
        }
    }
}
