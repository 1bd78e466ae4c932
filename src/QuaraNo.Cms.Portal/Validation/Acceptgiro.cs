namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Checks of Dutch payment (acceptgiro) data.
    /// </summary>
    public class Acceptgiro
    {
        /// <summary>
        /// The eleven-test of a 9 or 10 digit Dutch bank account number: the digits, weighted by their
        /// position from the right (1, 2, ...), add up to a multiple of 11.
        /// </summary>
        public bool CheckRekeningNummer(long rekeningNummer)
        {
            if (rekeningNummer < 100_000_000 || rekeningNummer > 9_999_999_999)
                return false;
            long sum = 0;
            for (var weight = 1; rekeningNummer > 0; weight++, rekeningNummer /= 10)
                sum += rekeningNummer % 10 * weight;
            return sum % 11 == 0;
        }
    }
}
