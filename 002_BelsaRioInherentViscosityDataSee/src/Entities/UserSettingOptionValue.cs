/*
 * One allowed key/value choice of a user setting; ToModel copies Id, Key and Value but not
 * UserSettingId.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class UserSettingOptionValue
    {
        public UserSettingOptionValue()
        {
        }

        /// <summary>
        /// Copies a template option, so that no two settings share one instance.
        /// </summary>
        public UserSettingOptionValue(UserSettingOptionValue optionValue)
        {
            // Only Key and Value are taken, so the copy keeps Id and UserSettingId at 0; a null
            // template throws NullReferenceException here.
            Key = optionValue.Key;
            Value = optionValue.Value;
        }

        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int UserSettingId { get; set; }

        public Core.Models.UserSettingOptionValue ToModel()
        {
            return new Core.Models.UserSettingOptionValue
            {
                Id = Id,
                Key = Key,
                Value = Value
            };
        }
    }
}
