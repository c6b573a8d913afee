/*
 * Declares a one-method callback contract that receives an integer count.
 */
namespace SYVOLIA.CmostPlus.Validation {

    public interface IValidationExceptionHandler {

        void ValidationExceptionsChanged(int count);
    }
}
