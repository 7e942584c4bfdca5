using System;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Data which captures test results
    /// </summary>
    public class ValidationData
    {
        /// <summary>
        /// The unique id
        /// </summary>
        public int Id
        {
            // Set once in the constructor, from the shared counter.
            get; private set;
        }
        /// <summary>
        /// A public field, unlike the other members, so it can be changed after construction.
        /// Json.NET still serializes it.
        /// </summary>
        public string Provider;
        /// <summary>
        /// The validation type
        /// </summary>
        public ValidationType ValidationType { get; private set; }
        /// <summary>
        /// The validation result
        /// </summary>
        public ValidationResult ValidationResult { get; private set; }
        /// <summary>
        /// The input names
        /// </summary>
        public string[] InputNames { get; private set; }
        /// <summary>
        /// The input collection
        /// </summary>
        public object[] InputCollection { get; private set; }
        /// <summary>
        /// The output names
        /// </summary>
        public string[] OutputNames { get; private set; }
        /// <summary>
        /// The output collection
        /// </summary>
        public object[] OutputCollection { get; private set; }
        /// <summary>
        /// The message supplied by the DistributorWave Function/System provider
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// The stack trace at the point the validation data was constructed
        /// </summary>
        public string StackTrace { get; private set; }

        /// <summary>
        /// The lock object used to protect the unique id.
        /// </summary>
        static object idLock = new object();
        /// <summary>
        /// The next id to be assigned when <see cref="ValidationData"/> is constructed.
        /// </summary>
        static int id = 1;
        /// <summary>
        /// Constructor for ValidationData
        /// </summary>
        /// <param name="provider">The provider</param>
        /// <param name="validationType">The validation type</param>
        /// <param name="validationResult">The validation result</param>
        /// <param name="inputnames">The input names</param>
        /// <param name="inputCollection">The input collection</param>
        /// <param name="outputnames">The output names</param>
        /// <param name="outputCollection">The output collection</param>
        /// <param name="message">The message</param>
        public ValidationData(string provider,
            ValidationType validationType,
            ValidationResult validationResult,
            string[] inputnames,
            object[] inputCollection,
            string[] outputnames,
            object[] outputCollection,
            string message)
        {
            // The lock makes the increment and the read one step, so concurrent constructions
            // never share an Id. The counter is bumped before it is read, so the first instance
            // gets Id 2.
            lock (idLock)
            {
                id++;
                Id = id;
            }
            Provider = provider;
            this.ValidationType = validationType;
            this.ValidationResult = validationResult;
            // The arrays are stored by reference. Names and collections pair up by index, and the
            // email body prints "unknown" where a name is missing.
            this.InputNames = inputnames;
            this.InputCollection = inputCollection;
            this.OutputNames = outputnames;
            this.OutputCollection = outputCollection;
            this.Message = message;
            // Records where the data was created. It goes into the serialized data along with the
            // rest.
            this.StackTrace = Environment.StackTrace;
        }
    }
}
