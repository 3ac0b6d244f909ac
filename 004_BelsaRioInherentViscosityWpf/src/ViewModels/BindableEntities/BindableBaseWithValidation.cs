/*
 * Adds per-property validation error tracking to Prism's bindable base and implements the
 * interface WPF bindings use to show validation messages. Errors live in a dictionary keyed by
 * property name. AddError and ClearErrors change that dictionary and raise ErrorsChanged, and
 * HasErrors reports whether any key remains. ValidateParameterValue clears the errors for one key,
 * then picks a range check from the parameter name and records a message when the value is not a
 * number or falls outside its limits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Constants.Limits;
using Prism.Mvvm;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableBaseWithValidation : BindableBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// ClearErrors removes a key entirely rather than leaving an empty list, which is why
        /// HasErrors can simply test whether any key exists.
        /// </summary>
        private readonly Dictionary<string, List<string>> ErrorsByPropertyName = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => ErrorsByPropertyName.Any();

        public bool HasPropertyErrors(string propertyName)
        {
            if (propertyName == null || !ErrorsByPropertyName.ContainsKey(propertyName)) { return false; }
            return ErrorsByPropertyName[propertyName].Count > 0;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null rather than an empty sequence for a null or unknown property name.
            if (propertyName == null || !ErrorsByPropertyName.ContainsKey(propertyName)) { return null; }
            return ErrorsByPropertyName[propertyName];
        }

        public void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void AddError(string propertyName, string error)
        {
            if (!ErrorsByPropertyName.ContainsKey(propertyName))
            {
                ErrorsByPropertyName[propertyName] = new List<string>();
            }

            // Duplicate messages are ignored, so calling AddError twice with the same text stores
            // one entry and raises ErrorsChanged once.
            if (!ErrorsByPropertyName[propertyName].Contains(error))
            {
                ErrorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        public void ClearErrors(string propertyName)
        {
            // Clearing a property that has no errors does nothing and raises no event.
            if (ErrorsByPropertyName.ContainsKey(propertyName))
            {
                ErrorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

        // This is written for instrument parameters.
        protected void ValidateParameterValue(string name, string value, string errorKey)
        {
            // errorKey names both the error entry and the public property being validated, and the
            // reflection call below relies on that property existing.
            ClearErrors(errorKey);

            if (string.IsNullOrWhiteSpace(value))
            {
                // A blank value is not flagged as an error. Instead the property named errorKey is
                // set to "0" through reflection, and validation of the blank value stops here.
                GetType().GetProperty(errorKey).SetValue(this, "0");
                return;
            }

            // A name matching none of the branches gets no check beyond the blank test, so any
            // text is accepted for it.
            if (name == "Speed" || name == EmbeddedCommandParameters.SolventPumpSpeed)
            {
                int x;

                if (int.TryParse(value, out x))
                {
                    // Bounds are inclusive, so a value equal to Min or Max passes. A parse failure
                    // and a range failure each add their own message.
                    if (x > SolventPumpSpeed.Max || x < SolventPumpSpeed.Min)
                    {
                        AddError(errorKey, string.Format("The speed is out of range. {0} - {1}", SolventPumpSpeed.Min, SolventPumpSpeed.Max));
                    }
                }
                else
                {
                    AddError(errorKey, "The parameter value entered has to be a number.");
                }
            }
            else if (name == EmbeddedCommandParameters.SyringeVolume)
            {
                double x;

                // Syringe volume is parsed as a double using the current culture's number format,
                // so fractional volumes are accepted, unlike the integer-only branches.
                if (double.TryParse(value, out x))
                {
                    if (x > SyringeVolume.Max || x < SyringeVolume.Min)
                    {
                        AddError(errorKey, string.Format("The volume is out of range. {0} - {1}", SyringeVolume.Min, SyringeVolume.Max));
                    }
                }
                else
                {
                    AddError(errorKey, "The parameter value entered has to be a number.");
                }
            }
            else if (name == "Position")
            {
                int x;
                if (int.TryParse(value, out x))
                {
                    if (x > SyringePosition.Max || x < SyringePosition.Min)
                    {
                        AddError(errorKey, string.Format("The position is out of range. {0} - {1}", SyringePosition.Min, SyringePosition.Max));
                    }
                }
                else
                {
                    AddError(errorKey, "The parameter value entered has to be a number.");
                }
            }
            else if (name == "MotorSpeed" || name == EmbeddedCommandParameters.MotorSpeed)
            {
                int x;
                if (int.TryParse(value, out x))
                {
                    // Motor speed is limited to 4–10 inclusive. This matches the
                    // StirrerDefaultMotorSpeed user setting rule.
                    if (x > MotorSpeed.Max || x < MotorSpeed.Min)
                    {
                        AddError(errorKey, string.Format("Motor speed is out of range. {0} - {1}", MotorSpeed.Min, MotorSpeed.Max));
                    }
                }
                else
                {
                    AddError(errorKey, "The parameter value entered has to be a number.");
                }
            }
        }
    }
}
