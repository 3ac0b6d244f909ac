/*
 * A named group of settings; ToModel converts its settings in ascending Id order, each with its
 * own option values, and turns a null collection into an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class UserSettingGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsHidden { get; set; }
        public virtual ICollection<UserSetting> UserSettings { get; set; }

        public Core.Models.UserSettingGroup ToModel()
        {
            return new Core.Models.UserSettingGroup
            {
                Id = Id,
                Name = Name,
                IsHidden = IsHidden,
                UserSettings = (UserSettings ?? new List<UserSetting>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
