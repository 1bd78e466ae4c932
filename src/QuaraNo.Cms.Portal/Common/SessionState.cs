namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// The state of a visitor's session, kept in its Status column.
    /// </summary>
    public enum eSessionState
    {
        /// <summary>There is no session.</summary>
        None = 0,
        /// <summary>A session without an account.</summary>
        Anonymous = 1,
        /// <summary>An account signed in with this session.</summary>
        SignedIn = 2,
        /// <summary>The signed-in session outlived its timeout.</summary>
        Expired = 3
    }
}
