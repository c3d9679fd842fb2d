/*
 * Downloads the database files named by a device project's devices. RunDownload checks that the
 * base URI, the target folder and the project are set, appends each device's non-empty
 * DatabaseFileName to DownloadUri and queues the results. DownloadFile then fetches the queued
 * files one at a time and synchronously, saving each under DownloadPath with the file name taken
 * from its URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.ViewModels
{
    public class DownLoadingAssistantForDeviceProject : Progman.WPFAPI.ViewModels.VMBase
    {
        /// <summary>
        /// The queue is a field, so URLs still waiting when a download fails stay queued and are
        /// fetched by the next run.
        /// </summary>
        private ConcurrentQueue<string> downloadUrls = new ConcurrentQueue<string>();

        public DownLoadingAssistantForDeviceProject()
        {

        }

        public string DownloadUri { get; set; }
        public string DownloadPath { get; set; }
        public DeviceProject Project { get; set; }

        /// <summary>
        /// Start the download process in device document level download mode.
        /// </summary>
        /// <returns></returns>
        public bool RunDownload()
        {
            // Returns false without downloading when a setting is missing. True means the queue
            // was processed, even when no device named a file.
            if (string.IsNullOrEmpty(DownloadUri) || string.IsNullOrEmpty(DownloadPath) || Project == null)
            {
                return false;
            }
            var downloadFileNames = new List<string>();
            foreach (var device in Project.Devices)
            {
                if (!string.IsNullOrEmpty(device.DatabaseFileName))
                {
                    downloadFileNames.Add(device.DatabaseFileName);
                }
            }
            DownloadFiles(downloadFileNames);
            return true;
        }

        /// <summary>
        /// Collect the URLs and start the download
        /// </summary>
        /// <param name="urls"></param>
        private void DownloadFiles(IEnumerable<string> urls)
        {
            foreach (var url in urls)
            {
                // The parts are joined by plain concatenation, so DownloadUri must end with its
                // separator. For example, a base ending in "/" plus "a.db" gives ".../a.db".
                downloadUrls.Enqueue(DownloadUri + url);
            }
            DownloadFile();
        }

        /// <summary>
        /// Download file
        /// </summary>
        private void DownloadFile()
        {
            string fileName = string.Empty;
            while (downloadUrls.Any())
            {
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        if (downloadUrls.TryDequeue(out string url))
                        {
                            fileName = Path.GetFileName(url);
                            // The target is DownloadPath followed directly by the URL's last
                            // segment, so DownloadPath must also end with a separator.
                            webClient.DownloadFile(url, DownloadPath + fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The first failure stops the loop and is rethrown with the file name, keeping
                    // the original exception as the inner exception.
                    throw new Exception("Cannot load file: " + fileName, ex);
                }
            }
        }
    }

}
