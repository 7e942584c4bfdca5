using System;
using System.Collections.Generic;
using System.Linq;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The validation constraint; the type of action (<see cref="ValidationMonitorAction"/>) with the data being associated with the action 
    /// (<see cref="ActionData"/>) that must occur for the action for the <see cref="ValidationType"/> under the <see cref="ValidationResult"/>
    /// </summary>
    public class ValidationConstraint
    {
        /// <summary>
        /// The validation type
        /// </summary>
        public ValidationType ValidationType { get; set; }
        /// <summary>
        /// The validation result
        /// </summary>
        public ValidationResult ValidationResult { get; set; }
        /// <summary>
        /// The action
        /// </summary>
        public ValidationMonitorAction Action { get; set; }
        /// <summary>
        /// The action data (email address, list of email addresses separated by semicolon, list of mobile numbers semicolon separated etc. for send email or send SMS)
        /// </summary>
        public string ActionData { get; set; }
        /// <summary>
        /// The recurrence count after whch the action is performed.
        /// </summary>
        public int RecurrenceCount { get; set; }
        /// <summary>
        /// True to reset the recurrence count each recurrence and require that observation each time; False to know aggreagte count
        /// </summary>
        public bool ResetEachRecurrence { get; set; }

        /// <summary>
        /// The data used to determine the recurrence count for the constraint.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Determine the action which should be returned for the provided validation data and if multiple instances of the constrait occur, the recurrence instance 
        /// where they meet the requirement.
        /// </summary>
        /// <param name="log">the log to which logging can be written</param>
        /// <param name="validationData">The validation data to be examined by the constraint</param>
        /// <returns>The action to be returned for the validation data is the either validation type or result are different; 
        /// otherwise until the recurrence count is meet the result will be DoNothing and the after the recurrence count is met, 
        /// the provided action will be returned.</returns>
        public ValidationMonitorAction GetAction(ILog log, ValidationData validationData)
        {
            // Starts as DoNothing, so a mismatch or a count still below RecurrenceCount returns no
            // action.
            ValidationMonitorAction result = ValidationMonitorAction.DoNothing;
            if (validationData.ValidationType == ValidationType && validationData.ValidationResult == ValidationResult)
            {
                // The count lives on this constraint object, so each constraint loaded from the
                // file keeps its own tally. Only matching data moves it.
                count++;
                // Example with RecurrenceCount 3: matches 1 and 2 return DoNothing and match 3
                // returns Action. With ResetEachRecurrence true, the next Action comes on match 6.
                // With false, every match from the third on returns Action. A RecurrenceCount of 0
                // or 1 fires on every match.
                if (count >= RecurrenceCount)
                {
                    if (ResetEachRecurrence)
                    {
                        // Clearing the count here makes the next firing need a full
                        // RecurrenceCount of new matches.
                        count = 0;
                    }
                    result = Action;
                }
            }
            else
            {
                // Non-matching data leaves count untouched, so matches need not be consecutive to
                // add up.
                log.Info($"Validation data with Id {validationData.Id} sent to ValidationConstraint check is invalid/inapplicable. Returning DoNothing.");
            }
            return result;
        }

        /// <summary>
        /// Read a validation constraint CSV file to determine the actions to be performed for each specific validation type.
        /// Each row of the file is composed of columns which match the properties of the <see cref="ValidationConstraint"/> 
        /// object in the matching order.
        /// <seealso cref="ValidationConstraint.ValidationType"/> 
        /// <seealso cref="ValidationConstraint.ValidationResult"/> 
        /// <seealso cref="ValidationConstraint.Action"/> 
        /// <seealso cref="ValidationConstraint.ActionData"/> 
        /// <seealso cref="ValidationConstraint.RecurrenceCount"/> 
        /// <seealso cref="ValidationConstraint.ResetEachRecurrence"/>
        /// </summary>
        /// <param name="log">The log to which logging can be written</param>
        /// <param name="CSVFile">The CSV File to be read (if it exists)</param>
        /// <returns>The list of validation constraints (if none are present an empty list is returned rather than null).</returns>
        public static List<ValidationConstraint> ReadFromFile(ILog log, string CSVFile)
        {
            var result = new List<ValidationConstraint>();
            // A null, empty or missing path gives an empty list and no exception.
            if (!string.IsNullOrEmpty(CSVFile) && System.IO.File.Exists(CSVFile))
            {
                log.Info($"Reading validation constraint file {CSVFile}");
                using (System.IO.StreamReader sr = new System.IO.StreamReader(CSVFile))
                {
                    int row = 0;
                    while (!sr.EndOfStream)
                    {
                        row++;
                        // The split has no quoting, so no field may contain a comma. Columns are
                        // fixed in this order: type, result, action, data, count, reset. Columns
                        // after the sixth are ignored.
                        var parts = sr.ReadLine().Split(',');
                        log.Info($"Parsing row {row} of validation constraint file");
                        try
                        {
                            ValidationConstraint constraint = new ValidationConstraint();
                            // Enum.Parse is case-sensitive here and also accepts numeric text. A
                            // header row or blank line fails at this point and is skipped.
                            constraint.ValidationType = (ValidationType)Enum.Parse(typeof(ValidationType), parts[0]);
                            constraint.ValidationResult = (ValidationResult)Enum.Parse(typeof(ValidationResult), parts[1]);
                            constraint.Action = (ValidationMonitorAction)Enum.Parse(typeof(ValidationMonitorAction), parts[2]);
                            constraint.ActionData = parts[3];
                            constraint.RecurrenceCount = int.Parse(parts[4]);
                            // bool.Parse accepts only "true" or "false", in any letter case.
                            constraint.ResetEachRecurrence = bool.Parse(parts[5]);
                            // A row is added only after all six columns parse, so a partly valid
                            // row never enters the list.
                            result.Add(constraint);
                            log.Info($"Row {row} of validation constraint parsed");
                        }
                        catch (Exception ex)
                        {
                            // A row with fewer than six columns throws IndexOutOfRangeException
                            // and is logged and skipped like any other bad row.
                            log.Exception(ex, $"Exception parsing row {row} of validation constraint from {CSVFile}. Continuing to next row");
                        }
                    }
                }
            }

            return result;
        }
    }
}
