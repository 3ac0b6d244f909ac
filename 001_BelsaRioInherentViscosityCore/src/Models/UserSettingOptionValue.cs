namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// Key is the label the user picks; Value is the stored setting value.
    /// </summary>
    public class UserSettingOptionValue : BaseModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
