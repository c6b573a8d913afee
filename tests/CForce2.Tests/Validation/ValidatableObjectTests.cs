/*
 * Checks the validation attributes through two small models. Well carries one rule of each kind,
 * with defaults that all pass. Band takes its range bounds from a nullable property and from a
 * dotted path into a parent Well. Each case breaks one property, so exactly one error is expected,
 * and its message is compared with the object's indexer and LastValidationStatus.
 */
using System.ComponentModel;
using SYVOLIA.CmostPlus.Validation;
using Xunit;
using RangeAttribute = SYVOLIA.CmostPlus.Validation.RangeAttribute;
using RequiredAttribute = SYVOLIA.CmostPlus.Validation.RequiredAttribute;
using StringLengthAttribute = SYVOLIA.CmostPlus.Validation.StringLengthAttribute;
using EmailAddressAttribute = SYVOLIA.CmostPlus.Validation.EmailAddressAttribute;
using CustomValidationAttribute = SYVOLIA.CmostPlus.Validation.CustomValidationAttribute;
using ValidationResult = SYVOLIA.CmostPlus.Validation.ValidationResult;

namespace CForce2.Tests.Validation
{
    public class Well : ValidatableObject
    {
        /// <summary>
        /// Name carries five rules, and the default W1 passes them all. The tests break them one at
        /// a time: an empty name, a hyphen, a leading digit, and more than 8 characters.
        /// </summary>
        [Required, DisplayName("Well name"), NameAllowWordOnly(false), NameStartWithAlphabetic, StringLength(8)]
        public string Name { get; set; } = "W1";

        [Range(1, 10)]
        public int Layers { get; set; } = 5;

        /// <summary>
        /// Low and High carry no attribute, so they are not counted. Rate still reads its bounds
        /// from them by name.
        /// </summary>
        public double Low { get; set; } = 0;
        public double High { get; set; } = 100;

        [DynamicRange(DynamicMin = "Low", DynamicMax = "High")]
        public double Rate { get; set; } = 50;

        [EmailAddress]
        public string Owner { get; set; } = "a@b.org";

        /// <summary>
        /// The rule names a public static method of Well, CheckEven, which returns Success for even
        /// numbers.
        /// </summary>
        [CustomValidation(typeof(Well), nameof(CheckEven))]
        public int Even { get; set; } = 2;

        [FileName]
        public string File { get; set; } = "case.dat";

        /// <summary>
        /// Child is excluded, so an invalid child Well leaves the parent valid and is not counted.
        /// </summary>
        [NoValidation]
        public Well Child { get; set; }

        public static ValidationResult CheckEven(object value, ValidationContext context) =>
            (int)value % 2 == 0 ? ValidationResult.Success : new ValidationResult(ValidationType.Error, "must be even");
    }

    public class Band : ValidatableObject
    {
        public double? Low { get; set; }
        public Well Parent { get; set; }

        /// <summary>
        /// With Low and Parent both null, Band still validates. With Parent set, the upper bound
        /// comes from Parent.High, which is 100 by default.
        /// </summary>
        [DynamicRange(DynamicMin = "Low", DynamicMax = "Parent.High")]
        public double Rate { get; set; } = 50;
    }

    public class ValidatableObjectTests
    {
        /// <summary>
        /// Fails the test unless there is exactly one error. It then checks that the error belongs
        /// to w and that the indexer for the property returns the same message.
        /// </summary>
        static string OnlyError(Well w, string property)
        {
            var results = w.GetValidationResults();
            Assert.False(w.IsValid());
            Assert.Single(results.Errors);
            Assert.Equal(ValidationStatus.Error, w.LastValidationStatus);
            Assert.Equal(results.Errors[0].Message, w[property]);
            Assert.Same(w, results.Errors[0].Object);
            return results.Errors[0].Message;
        }

        [Fact]
        public void ValidObjectPasses()
        {
            var w = new Well { Child = new Well { Name = "" } };
            Assert.True(w.IsValid());
            Assert.Equal("", w.Error);
            // Six properties carry rules: Name, Layers, Rate, Owner, Even and File.
            Assert.Equal(6, w.TotalPropertiesWithValidationCount);
            Assert.Equal(6, w.ValidPropertiesCount);
        }

        [Fact]
        public void RequiredUsesDisplayName()
        {
            Assert.Equal("A value for Well name is required", OnlyError(new Well { Name = "" }, "Name"));
            // A leading space is one of the characters the name rule refuses.
            Assert.True(new Well { Name = "  x" }.GetValidationResults().Errors.Count > 0); // space not allowed
        }

        [Fact]
        public void NameRulesRejectBadCharactersAndStart()
        {
            Assert.Contains("and underscore", OnlyError(new Well { Name = "W-1" }, "Name"));
            Assert.Equal("The Name must begin with an alphabetic character", OnlyError(new Well { Name = "1W" }, "Name"));
            Assert.Equal("The allowed length is 8", OnlyError(new Well { Name = "W123456789" }, "Name"));
        }

        [Fact]
        public void RangeAndDynamicRangeAreInclusive()
        {
            // Both ranges are inclusive: 10 is the top of 1 to 10, and 100 is the top of Low to
            // High.
            Assert.True(new Well { Layers = 10, Rate = 100 }.IsValid());
            Assert.Contains("[11] should be between 1 and 10", OnlyError(new Well { Layers = 11 }, "Layers"));
            // Text that is not a number is reported as an error, not thrown as an exception.
            Assert.Equal(ValidationType.Error, new RangeAttribute(1, 10).IsValid("abc", new ValidationContext(new Well()) { MemberName = "Layers" }).Type);
            var w = new Well { Rate = 150 };
            Assert.Contains("should be between 0 and 100", OnlyError(w, "Rate"));
            // Raising High to 200 makes the same Rate of 150 pass, because the bound is read from
            // the property at validation time.
            w.High = 200;
            Assert.True(w.IsValid());

            var layers = new ValidationContext(new Well()) { MemberName = "Layers" };
            Assert.Contains("[99999999999] should be between 1 and 10", new RangeAttribute(1, 10).IsValid("99999999999", layers).Message);
            // With an int range built from strings, a value too large for int is still reported as
            // an error.
            Assert.Equal(ValidationType.Error, new RangeAttribute(typeof(int), "1", "10").IsValid("99999999999", layers).Type);
            Assert.True(new Band().IsValid());
            Assert.True(new Band { Low = 0, Parent = new Well() }.IsValid());
            // Low = 60 lifts the lower bound above the default Rate of 50.
            Assert.Contains("[50] should be between 60 and 100", new Band { Low = 60, Parent = new Well() }["Rate"]);
        }

        [Fact]
        public void DisplayNameFallsBackWithoutAProperty()
        {
            // Without a MemberName there is no display name. An unknown member name is used as it
            // stands, and a DisplayName attribute takes precedence.
            Assert.Null(new ValidationContext(new Well()).DisplayName);
            Assert.Equal("Nope", new ValidationContext(new Well()) { MemberName = "Nope" }.DisplayName);
            Assert.Equal("Well name", new ValidationContext(new Well()) { MemberName = "Name" }.DisplayName);
            // The range message still reports the value and bounds when the context names no
            // member.
            Assert.Contains("[11] should be between 1 and 10", new RangeAttribute(1, 10).IsValid(11, new ValidationContext(new Well())).Message);
        }

        [Fact]
        public void EmailCustomAndFileNameRules()
        {
            Assert.Equal("Email address cannot be empty.", OnlyError(new Well { Owner = "" }, "Owner"));
            Assert.Equal("must be even", OnlyError(new Well { Even = 3 }, "Even"));
            // An embedded null character makes the file name invalid.
            Assert.Contains("contains invalid characters", OnlyError(new Well { File = "a\0b" }, "File"));
        }

        [Fact]
        public void FolderNameRejectsEmptyAndMissing()
        {
            var attr = new FolderNameAttribute();
            var ctx = new ValidationContext(new Well()) { MemberName = "File" };
            // A blank name is refused as empty, not as a folder that does not exist.
            Assert.Equal("Folder name cannot be empty", attr.IsValid(" ", ctx).Message);
            Assert.Equal("Folder does not exist", attr.IsValid(Guid.NewGuid().ToString(), ctx).Message);
            // The pipe gives the character error rather than "does not exist", so characters are
            // checked before existence. "." names an existing folder and passes with null.
            Assert.Equal("Folder name contains invalid characters", attr.IsValid("a|b", ctx).Message);
            Assert.Null(attr.IsValid(".", ctx));
        }
    }
}
