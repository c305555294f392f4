/*
 * Declares startup downloads, which report progress text through a callback, and a reset of
 * group-specific data.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IInitializationService
    {
        Task<bool> ResetGroupSpecificData();
        Task<bool> DoInitialDownloads(Action<string> doOnLoad);
    }
}
