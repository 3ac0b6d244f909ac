/*
 * Records pass or fail results of named system tests and looks up the latest one; the last-run
 * time is a nullable DateTime.
 */
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface ISystemTestService
    {
        Task<SystemTest> CreateSystemTest(string name, bool hasPassed);

        DateTime? SystemTestLastRan(string name);

        SystemTest GetLatestSystemTest(string name);
    }
}
