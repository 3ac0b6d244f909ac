/*
 * The stored form of a board command, converting to and from the core model, with its parameters
 * as a lazy-loadable collection.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    /// <summary>
    /// A stored board command. Data holds the model's CommandId.
    /// </summary>
    public class EmbeddedCommand
    {
        public EmbeddedCommand()
        {
        }

        /// <summary>
        /// Copies only the scalars: Id stays 0 so the database assigns it, and
        /// EmbeddedCommandParameters stays null, so parameters must be attached separately.
        /// </summary>
        public EmbeddedCommand(Core.Models.EmbeddedCommand command)
        {
            Name = command.Name;
            Data = command.CommandId;
            DeviceType = command.DeviceType;
            IsPriorityCmd = command.IsPriorityCmd;
            IsImmediateCmd = command.IsImmediateCmd;
            ErrorMessage = command.ErrorMessage;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public short Data { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool IsPriorityCmd { get; set; }
        public bool IsImmediateCmd { get; set; }
        public string ErrorMessage { get; set; }
        public virtual ICollection<EmbeddedCommandParameter> EmbeddedCommandParameters { get; set; }

        /// <summary>
        /// Parameters come out in Id order, and an unloaded or null collection gives an empty list,
        /// so the model never holds a null list.
        /// </summary>
        public Core.Models.EmbeddedCommand ToModel()
        {
            return new Core.Models.EmbeddedCommand
            {
                Id = Id,
                Name = Name,
                CommandId = Data,
                DeviceType = DeviceType,
                IsPriorityCmd = IsPriorityCmd,
                IsImmediateCmd = IsImmediateCmd,
                ErrorMessage = ErrorMessage,
                EmbeddedCommandParameters = (EmbeddedCommandParameters ?? new List<EmbeddedCommandParameter>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
