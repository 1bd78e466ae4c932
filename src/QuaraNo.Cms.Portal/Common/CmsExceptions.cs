namespace QuaraNo.Cms
{
    /// <summary>
    /// The account may not do this; answered with 401.
    /// </summary>
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException() : base("Not authorized")
        {
        }

        public NotAuthorizedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The request is not valid; answered with 400.
    /// </summary>
    public class InvalidRequestException : Exception
    {
        public InvalidRequestException() : base("Invalid request")
        {
        }

        public InvalidRequestException(string message) : base(message)
        {
        }
    }
}
