/*
 * Declares the high-level analysis workflow: sample prep initialization, preparing the next queued
 * sample, system tests, running all samples, cancellation and executing one EmbeddedCommandMethod
 * against a Sample. Each operation returns a Task, while progress and completion are announced
 * through events; only the linearity and ratio stability events carry SystemChecksResultEventArgs,
 * and the rest use plain EventHandler.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IInherentViscosityAnalyzer
    {
        AnalyzerInfo AnalyzerInfo { get; }

        event EventHandler<SystemChecksResultEventArgs> LinearityCheckCompleted;

        event EventHandler<SystemChecksResultEventArgs> RatioStabilityCheckCompleted;

        event EventHandler SampleStatusUpdated;

        event EventHandler ProductionSamplingStarted;

        event EventHandler SampleAnalysisCompleted;

        event EventHandler SamplePrepCompleted;

        event EventHandler PrepareSystemForUseCompleted;

        event EventHandler QuickPrepMethodCompleted;

        event EventHandler OperationCanceled;

        event EventHandler SamplePrepInitCompleted;

        event EventHandler QueuedSamplePrepped;

        Task ResetDevice();

        Task RunSamplePrepInit();

        Task PrepareNextQueuedSample();

        Task RunSystemTests(bool runLinearityCheck);

        Task RunAllSamples();

        Task CancelOperation();

        Task ExecuteMethod(EmbeddedCommandMethod embeddedCommandMethod, Sample sample);
    }
}
