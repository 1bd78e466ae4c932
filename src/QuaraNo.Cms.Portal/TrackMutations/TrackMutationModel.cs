namespace QuaraNo.Cms.TrackMutations
{
    public enum TypeOfMutation
    {
        Created = 1,
        Updated = 2,
        Deleted = 3
    }

    /// <summary>
    /// One tracked mutation: which row of which source changed, and how.
    /// </summary>
    public class TrackMutationModel
    {
        public uint? Id { get; set; }
        public string Source { get; set; }
        public uint? FkMutation { get; set; }
        public TypeOfMutation TypeOfMutation { get; set; }
        public DateTime? DateCreated { get; set; }
    }
}
