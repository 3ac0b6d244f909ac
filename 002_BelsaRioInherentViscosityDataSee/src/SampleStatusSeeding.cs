/*
 * Keeps the SampleStatus table matched to a fixed list of seven status names. Names in the list
 * but missing from the table are staged for insert, and rows whose names are not in the list are
 * staged for delete. Matching is by exact Name only, and nothing is saved here, so the caller must
 * save the context.
 */
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;

using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Seeding
{
	public static class SampleStatusSeeding
	{
		public static void ReconcileSeededSampleStatuses(DataContext context)
		{
			SampleStatus[] seedSampleStatuses = GetSampleStatuses();

			// Seeded statuses that are not in the database yet
			var sampleStatusesToAdd = seedSampleStatuses.Where(x => !context.SampleStatus.Any(y => y.Name == x.Name)).ToList();

			context.SampleStatus.AddRange(sampleStatusesToAdd);

			// Database statuses that are not among the seeded statuses
			var sampleStatusesToRemove = context.SampleStatus.ToList().Where(x => !seedSampleStatuses.Any(y => y.Name == x.Name)).ToList();

			// A renamed entry in GetSampleStatuses therefore deletes the old row and inserts a new
			// one, rather than renaming it.
			context.SampleStatus.RemoveRange(sampleStatusesToRemove);
		}

		public static SampleStatus[] GetSampleStatuses()
		{
			SampleStatus[] sampleStatuses =
			{
				new SampleStatus
				{
					Name = "PreWeigh"
				},
				new SampleStatus
				{
					Name = "Queued"
				},
				new SampleStatus
				{
					Name = "Preparing"
				},
				new SampleStatus
				{
					Name = "Dissolving"
				},
				new SampleStatus
				{
					Name = "Ready"
				},
				new SampleStatus
				{
					Name = "Analyzing"
				},
				new SampleStatus
                {
					Name = "Completed"
				}

			};
			return sampleStatuses;
		}

	}
}
