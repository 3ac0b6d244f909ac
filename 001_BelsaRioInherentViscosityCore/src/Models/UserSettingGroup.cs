/*
 * A named settings group with its own IsHidden flag. Its settings list starts empty, never null.
 */
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class UserSettingGroup : BaseModel
    {
        public string Name { get; set; }
        public bool IsHidden { get; set; }
        public List<UserSetting> UserSettings { get; set; } = new List<UserSetting>();
    }
}
