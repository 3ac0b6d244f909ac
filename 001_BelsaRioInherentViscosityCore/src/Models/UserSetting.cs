using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// Key is the UserSettingKey member name; Value is held as text and Type names its .NET type.
    /// The option list is empty, never null, for a setting without options.
    /// </summary>
    public class UserSetting : BaseModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public bool HasOptionValues { get; set; }
        public bool IsRestricted { get; set; }
        public bool IsHidden { get; set; }
        public int DeviceType { get; set; }
        public List<UserSettingOptionValue> UserSettingOptionValues { get; set; } = new List<UserSettingOptionValue>();
    }
}
