/*
 * The stored form of a command parameter with its option values. It offers a copy constructor for
 * reusing template parameters and ToModel for the core form.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class EmbeddedCommandParameter
    {
        public EmbeddedCommandParameter()
        {
        }

        /// <summary>
        /// Copies a template parameter, its option values as new objects, so that no two commands
        /// share one instance.
        /// </summary>
        public EmbeddedCommandParameter(EmbeddedCommandParameter parameter)
        {
            Name = parameter.Name;
            Type = parameter.Type;
            HasOptionValues = parameter.HasOptionValues;
            // A template without an option collection leaves this null. The copied options have Id
            // 0 and no parent id, so when the copy is added with its command, EF sees them as new
            // rows and sets their keys.
            EmbeddedCommandParameterOptionValues = parameter.EmbeddedCommandParameterOptionValues?
                .Select(x => new EmbeddedCommandParameterOptionValue { Name = x.Name, Value = x.Value })
                .ToList();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool HasOptionValues { get; set; }
        /// <summary>
        /// Not copied by the constructor above: EF fills it from the command whose collection holds
        /// the parameter.
        /// </summary>
        public int EmbeddedCommandId { get; set; }
        public virtual ICollection<EmbeddedCommandParameterOptionValue> EmbeddedCommandParameterOptionValues { get; set; }

        /// <summary>
        /// The model keeps no EmbeddedCommandId, and its option values come out in Id order, empty
        /// when none were loaded.
        /// </summary>
        public Core.Models.EmbeddedCommandParameter ToModel()
        {
            return new Core.Models.EmbeddedCommandParameter
            {
                Id = Id,
                Name = Name,
                Type = Type,
                HasOptionValues = HasOptionValues,
                EmbeddedCommandParameterOptionValues = (EmbeddedCommandParameterOptionValues ?? new List<EmbeddedCommandParameterOptionValue>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
