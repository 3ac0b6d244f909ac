using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    /// <summary>
    /// This interface provides several methods for manipulating Sample information.
    /// </summary>
    public interface ISampleService
    {
        /// <summary>
        /// This method allows the user to add a new sample into the database.
        /// </summary>
        /// <param name="name">The name of the sample.</param>
        /// <returns>A task that will return a Sample model after being inputted into the database.</returns>
        Task<Sample> CreateSample(string name);

        /// <summary>
        /// This method allows multiple new samples to be created at once.
        /// </summary>
        /// <param name="name">The name of the sample.</param>
        /// <param name="numberOfSamplesToPrepopulate">The number of samples to create by default.</param>
        /// <returns>A task that completes when the samples have been inputted into the database.</returns>
        Task CreateSamples(string name, int numberOfSamplesToPrepopulate);

        /// <summary>
        /// This method retrieves a specific sample based on the sample id.
        /// </summary>
        /// <param name="sampleId">The sample's unique id. </param>
        /// <returns>The Sample object.</returns>
        Sample GetSample(int sampleId);

        /// <summary>
        /// This method retrieves a List of Samples.
        /// </summary>
        /// <returns>A List of Sample objects that are queued.</returns>
        Task<List<Sample>> GetSamples();

        /// <summary>
        /// Gets the list of archived samples from the database.
        /// </summary>
        /// <param name="start">The first date and time from which to return archived samples.</param>
        /// <param name="end">The last date and time from which to return archived samples.</param>
        /// <returns>A List of <see cref="Sample"/>.</returns>
        Task<List<Sample>> GetArchivedSamples(DateTime? start = null, DateTime? end = null);

        /// <summary>
        /// Gets the list of non-archived samples from the database.
        /// </summary>
        /// <returns>A List of <see cref="Sample"/>.</returns>
        Task<List<Sample>> GetNonArchivedSamples();

        /// <summary>
        /// This method retrieves a list of samples that need weighing next.
        /// </summary>
        /// <returns>A list of Samples that are ordered by sequence only if the Sample Status is Queued, WeighingHolding, and WeighingQueued.</returns>
        Task<List<Sample>> GetSamplesToWeigh();

        /// <summary>
        /// This method retrieves a list of samples that need to be weighed/prepared next.
        /// </summary>
        /// <returns>A list of Samples that are ordered by sequence only if the Sample Status is WeighingComplete, PreppingHolding, PreppingQueued, and Prepping.</returns>
        Task<List<Sample>> GetSamplesToPrepare();

        /// <summary>
        /// This method takes a sample Id and returns a sample eagerly loaded with injections and measurements
        /// </summary>
        Task<Sample> GetSampleWithInjectionMeasurements(int sampleId);

        /// <summary>
        /// This method allows the user to update a Sample.
        /// </summary>
        /// <param name="sample">The Sample object that is being updated.</param>
        /// <returns>A task that completes after the Sample is updated in the database.</returns>
        Task UpdateSample(Sample sample);

        /// <summary>
        /// This method allows the user to remove a specific sample.
        /// </summary>
        /// <param name="sampleId">The sample to be removed.</param>
        /// <returns>A List of Samples.</returns>
        Task<IEnumerable<Sample>> DeleteSample(int sampleId);

        /// <summary>
        /// This method is used to advance a sample to the next stage in the workflow.
        /// </summary>
        /// <param name="sampleId">The sample that needs to be advanced to the next stage.</param>
        Task SampleToNextStage(int sampleId);

        /// <summary>
        /// This method returns a list of completed samples.
        /// </summary>
        /// <returns>An IEnumerable of Samples that are no longer active.</returns>
        Task<IEnumerable<Sample>> ArchiveCompletedSamples();

        /// <summary>
        /// This method allows the user to update the sequence order of samples.
        /// </summary>
        /// <param name="sampleThatIsMoving">The sample that is currently being moved to a new spot.</param>
        /// <param name="oldSequenceValue">The number value in the DataGrid view where the sample was originally located.</param>
        /// <param name="newSequenceValue">The number value in the DataGrid view where the sample was moved to.</param>
        /// <returns>A List of Samples.</returns>
        Task<IEnumerable<Sample>> UpdateSequenceOrder(Sample sampleThatIsMoving, int oldSequenceValue, int newSequenceValue);

        /// <summary>
        /// This method will return the next sample that is ready to be analyzed.
        /// </summary>
        /// <returns>Sample object</returns>
        Sample GetNextReadySample();

        /// <summary>
        /// This method will return the next queued sample.
        /// </summary>
        /// <returns>A sample object with a sequence number that is higher than any other sample that is currently ready</returns>
        Sample GetNextQueuedSample();

        /// <summary>
        /// This method returns a SampleStatistic that can be used on the Sample Details window.
        /// </summary>
        /// <param name="sampleId">The sample id.</param>
        /// <returns>A object of SampleStatistic.</returns>
        SampleStatistic GetSampleStatistic(int sampleId);

        /// <summary>
        /// This method sets a Sample's SampleStatistic based on the information contained in the parameter.
        /// </summary>
        /// <param name="sampleId">The sample id.</param>
        /// <param name="sampleStatistic">The sample statistic.</param>
        /// <returns>A Sample object.</returns>
        Task<Sample> SetSampleStatistic(int sampleId, SampleStatistic sampleStatistic);

        /// <summary>
        /// This method creates a List of Samples based on which samples are over their dissolution time.
        /// </summary>
        /// <returns>A List of Samples.</returns>
        Task<List<Sample>> CheckDissolutionTime();

        /// <summary>
        /// This method deletes samples that did not need to run based on sequence order.
        /// </summary>
        /// <returns>An IEnumerable of Samples.</returns>
        Task<IEnumerable<Sample>> DeleteQueuedSamples();

        /// <summary>
        /// This method gets a collection of sample positions that exist in the AutoSampler.
        /// </summary>
        /// <returns>An IEnumerable of int.</returns>
        IEnumerable<int> GetSamplePositionsInAutoSampler();

        /// <summary>
        /// This method checks to see what the next sample is that needs to be weighed.
        /// </summary>
        /// <returns> A Sample that needs to be weighed.</returns>
        Sample GetNextPreWeighSample();

        /// <summary>
        /// Verifies that the specified amount of solution to inject into the viscometer is in the appropriate range for good data.
        /// </summary>
        /// <param name="volume">The volume of solution to inject in uL.</param>
        /// <returns> True if within boundaries, false otherwise.</returns>
        bool IsVolumeWithinRange(double volume);

        /// <summary>
        /// Creates the wash sample for washing the viscometer between sample analyses. 
        /// </summary>
        /// <returns>A task that completes when the wash sample is created.</returns>
        Task CreateWashSamples();

        /// <summary>
        /// Deletes the wash sample for washing the viscometer between sample analyses. 
        /// </summary>
        /// <returns>A task that completes when the wash sample is deleted.</returns>
        Task DeleteQueuedWashSamples();
    }
}
