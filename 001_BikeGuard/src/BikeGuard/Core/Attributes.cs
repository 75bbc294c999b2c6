/*
 * Attributes whose descriptions and display names are looked up by key through Helper.GetResource
 * each time they are read. The Required variant takes its error message from the
 * validate_required_msg entry of ViewRes.Texts.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BikeGuard.Core
{
    public class DescriptionLocalizeAttribute : DescriptionAttribute
    {
        private readonly string m_key;

        public DescriptionLocalizeAttribute(string key)
        {
            m_key = key;
        }

        public override string Description
        {
            // Looked up on every read; the key is not checked when the attribute is built.
            get { return Helper.GetResource(m_key); }
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string m_key;

        public LocalizedDisplayNameAttribute(string key)
        {
            m_key = key;
        }

        public override string DisplayName
        {
            get { return Helper.GetResource(m_key); }
        }
    }

    public class LocalizeRequiredAttribute : RequiredAttribute
    {
        public LocalizeRequiredAttribute()
        {
            ErrorMessageResourceType = typeof(ViewRes.Texts);
            ErrorMessageResourceName = "validate_required_msg";
        }
    }
}
