/*
 * Collects validation results in insertion order and tracks an overall status that only rises in
 * severity, from Valid through Information and Warning to Error. Each Add updates the status
 * before the duplicate check, so a rejected duplicate still affects Status.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SYVOLIA.CmostPlus.Validation {

    public enum ValidationStatus {
        Valid,
        Information,
        Warning,
        Error
    }

    public class ValidationResults : IEnumerable<ValidationResult> {
        private readonly List<ValidationResult> results;

        public ValidationResults() {
            results = new List<ValidationResult>();
            // An empty collection reports Valid.
            Status = ValidationStatus.Valid;
        }

        public ValidationStatus Status { get; private set; }

        public int Count => results.Count;

        /// <summary>
        /// Each result goes through the single-result Add, so status and duplicate rules apply to
        /// every merged item.
        /// </summary>
        public void Add(ValidationResults otherResults) {
            foreach(var result in otherResults) {
                Add(result);
            }
        }

        /// <summary>
        /// Example: adding Warning then Information leaves Warning, and once Error is reached no
        /// later type lowers it.
        /// </summary>
        public void Add(ValidationResult result) {
            switch (result.Type) {
            case ValidationType.Error:
                Status = ValidationStatus.Error;
                break;

            case ValidationType.Warning:
                if (Status != ValidationStatus.Error)
                    Status = ValidationStatus.Warning;
                break;

            case ValidationType.Information:
                if (Status != ValidationStatus.Error && Status != ValidationStatus.Warning)
                    Status = ValidationStatus.Information;
                break;
            }

            if (!Contains(result))
                results.Add(result);
        }

        public bool Contains(ValidationResult result) {
            foreach (var r in results) {
                // The reference check runs first, then EqualsTo, so two results with the same type
                // and text and no attached object count as duplicates.
                if ((r == result) || (r.EqualsTo(result)))
                    return true;
            }
            return false;
        }

        public List<ValidationResult> Errors {
            get { return filterByType(ValidationType.Error); }
        }

        public List<ValidationResult> Warnings {
            get { return filterByType(ValidationType.Warning); }
        }

        public List<ValidationResult> Messages {
            get { return filterByType(ValidationType.Information); }
        }

        /// <summary>
        /// Returns the internal list itself, so items added through it skip the status update and
        /// the duplicate check.
        /// </summary>
        public List<ValidationResult> AllResults => results;

        private List<ValidationResult> filterByType(ValidationType resultType) {
            // Builds a new list on every call from the current contents.
            return this.Where(x => x.Type == resultType).ToList();
        }

        public IEnumerator<ValidationResult> GetEnumerator() {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
