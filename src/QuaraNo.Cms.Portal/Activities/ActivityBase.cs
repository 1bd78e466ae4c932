using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace QuaraNo.Cms.Activities
{
    /// <summary>
    /// The label an activity type is stored under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ActivityLabelAttribute : Attribute
    {
        public ActivityLabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; }
    }

    /// <summary>
    /// Something that happened, stored as a row of the activity stream under its type's activity;
    /// its own properties travel as JSON.
    /// </summary>
    public abstract class ActivityBase<T> where T : ActivityBase<T>
    {
        [JsonIgnore]
        public uint? Id { get; set; }

        public int? Progress { get; set; }

        /// <summary>
        /// The row this activity refers to, e.g. an earlier activity.
        /// </summary>
        [JsonIgnore]
        public uint? FkRefProp { get; set; }

        [JsonIgnore]
        public uint? FkAccount { get; set; }

        [JsonIgnore]
        public DateTime? DateCreated { get; set; }

        public bool Save(CmsRequestContext requestContext)
        {
            return requestContext.Services.GetRequiredService<ICmsActivitiesService>().Save(requestContext, (T)this);
        }
    }

    [ActivityLabel("Contact")]
    public class ContactActivity : ActivityBase<ContactActivity>
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A file uploaded to the private storage, waiting to be used.
    /// </summary>
    [ActivityLabel("TempFileInfo")]
    public class TempFileInfoActivity : ActivityBase<TempFileInfoActivity>
    {
        public string Filename { get; set; }
        public string Mimetype { get; set; }
        public long? Size { get; set; }

        /// <summary>
        /// A file name safe for storage: white space becomes "-", other signs but "." "_" and "-"
        /// are dropped, letters keep their case.
        /// </summary>
        public static string NormalizeFilename(string filename)
        {
            var name = Regex.Replace(filename ?? "", @"\s+", "-");
            return Regex.Replace(name, @"[^\w.\-]", "");
        }
    }

    public static class ActivityLabels
    {
        /// <summary>
        /// The type's own <see cref="ActivityLabelAttribute"/> label, else its name.
        /// </summary>
        public static string GetLabel(Type type) => type.GetCustomAttribute<ActivityLabelAttribute>(false)?.Label ?? type.Name;
    }
}
