/*
 * A configurable setting with its value, display data, flags, device type, group id and optional
 * allowed values; ToModel converts each option value in ascending Id order.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class UserSetting
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// A stored flag, kept apart from whether the option collection has any items.
        /// </summary>
        public bool HasOptionValues { get; set; }
        public bool IsRestricted { get; set; }
        public bool IsHidden { get; set; }
        public int DeviceType { get; set; }
        public int UserSettingGroupId { get; set; }
        public virtual ICollection<UserSettingOptionValue> UserSettingOptionValues { get; set; }

        /// <summary>
        /// A null option collection gives an empty list; UserSettingGroupId is not passed to the
        /// model.
        /// </summary>
        public Core.Models.UserSetting ToModel()
        {
            return new Core.Models.UserSetting
            {
                Id = Id,
                Key = Key,
                Value = Value,
                DisplayName = DisplayName,
                Type = Type,
                HasOptionValues = HasOptionValues,
                IsRestricted = IsRestricted,
                IsHidden = IsHidden,
                DeviceType = DeviceType,
                UserSettingOptionValues = (UserSettingOptionValues ?? new List<UserSettingOptionValue>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
