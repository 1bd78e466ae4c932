using System.ComponentModel.DataAnnotations;

namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// The value, when there is one, is an e-mail address (<see cref="EmailAddressValidation"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class CmsEmailAttribute : DataTypeAttribute
    {
        public CmsEmailAttribute() : base(DataType.EmailAddress)
        {
        }

        public override bool IsValid(object value)
        {
            if (value == null)
                return true;
            var address = value as string;
            return address != null && new EmailAddressValidation().IsValid(ref address);
        }
    }
}
