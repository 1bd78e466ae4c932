using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace QuaraNo.Cms.Controllers
{
    /// <summary>
    /// The answer of a JSON action: whether it succeeded, an error, and the errors per field.
    /// </summary>
    public abstract class VerboseResponseResultBase
    {
        public bool Succes { get; set; }

        public string Error { get; set; }

        public Dictionary<string, List<string>> Errors { get; set; }

        /// <summary>
        /// Takes the model state's errors: the first becomes <see cref="Error"/>.
        /// </summary>
        public void SetError(ModelStateDictionary modelState)
        {
            Succes = false;
            Errors = modelState.Where(m => m.Value.Errors.Count > 0)
                .ToDictionary(m => m.Key, m => m.Value.Errors.Select(e => e.ErrorMessage).ToList());
            Error = Errors.SelectMany(e => e.Value).FirstOrDefault();
        }

        public void SetError(string error)
        {
            Succes = false;
            Error = error;
        }
    }

    public class VerboseResponseResult : VerboseResponseResultBase
    {
        public object Data { get; set; }
    }

    public class VerboseResponseResult<T> : VerboseResponseResultBase
    {
        public T Data { get; set; }
    }
}
