/*
 * Lists the three severities a single validation result can carry.
 */
namespace SYVOLIA.CmostPlus.Validation {

    public enum ValidationType {
        Information,
        Warning,
        Error
    }
}
