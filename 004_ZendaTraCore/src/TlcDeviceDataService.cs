/*
 * Stores paired devices as JSON files in one folder through the MvvmCross file store, one file per
 * device id. Every public method does its file work on a thread-pool task while holding a single
 * lock, so the reads and writes of one instance never interleave. A write goes first to a uniquely
 * named temp file, which is then moved over the device file. Readers accept only names with the
 * device prefix. A missing or unparsable file yields null from a single lookup and is left out of
 * the full listing, rather than raising an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using MvvmCross.Platform;

namespace ZendaTra.Core
{
    public class TlcDeviceDataService : ITlcDeviceDataService
    {
        private const string MvxTagTrace = "TlcDeviceDataService";
        private static readonly string Folder = "tlc_devices";
        private static readonly string FilePrefix = "tlc_device_";
        private static readonly string TempFilePrefix = "temp_tlc_device_";

        private readonly IMvxFileStore _fileStore;
        /// <summary>
        /// The lock is shared by every file operation of this instance only; a second instance of
        /// the service would not be serialized against this one.
        /// </summary>
        private readonly object _fileLock = new object();

        public TlcDeviceDataService(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        public Task AddDeviceToCache(PairedTlcDevice pairedTlcDevice)
        {
            return Task.Run(() =>
            {
                lock (_fileLock)
                {
                    var jsonString = JsonConvert.SerializeObject(pairedTlcDevice);
                    // The temp file is created inside the same folder as the device files, and its
                    // name starts with the temp prefix. The listing therefore never mistakes it
                    // for a device.
                    var tempPath = BuildTempPathString();
                    var path = BuildPathString(pairedTlcDevice.Id.ToString());

                    _fileStore.EnsureFolderExists(Folder);
                    _fileStore.WriteFile(tempPath, jsonString);
                    // Passing true lets the move replace an existing file for the same id, so
                    // saving a known device overwrites its record. A failed move surfaces as a
                    // TlcDeviceDataServiceException on the returned task.
                    var moveSuccessful = _fileStore.TryMove(tempPath, path, true);

                    if (!moveSuccessful)
                    {
                        throw new TlcDeviceDataServiceException("Failed adding device to cache.");
                    }
                }
            });
        }

        public Task DeleteDeviceFromCache(Guid deviceId)
        {
            return Task.Run(() =>
            {
                lock (_fileLock)
                {
                    var path = BuildPathString(deviceId.ToString());
                    _fileStore.DeleteFile(path);
                }
            });
        }

        private string BuildPathString(string deviceId)
        {
            // Produces, for example, "tlc_devices/tlc_device_" followed by the id, mapped to the
            // platform's native path. Lookups must pass the id in the same text form used when the
            // device was written, or no file matches.
            var pathString = Folder + "/" + FilePrefix + deviceId;
            return _fileStore.NativePath(pathString);
        }

        private string BuildTempPathString()
        {
            // A new Guid per call gives each write its own temp name.
            var tempId = Guid.NewGuid().ToString();
            var pathString = Folder + "/" + TempFilePrefix + tempId;
            return _fileStore.NativePath(pathString);
        }

        public Task<PairedTlcDevice> GetTlcDevice(string deviceId)
        {
            // The path is built on the caller's thread before the task starts; only the file
            // access itself runs inside the lock.
            var devicePath = BuildPathString(deviceId);
            return Task.Run(() =>
            {
                lock (_fileLock)
                {
                    PairedTlcDevice tlcDevice = null;
                    string jsonContent;
                    // Returns null when the file is missing, cannot be read, or fails to parse, so
                    // callers must check for null.
                    if (_fileStore.Exists(devicePath) && _fileStore.TryReadTextFile(devicePath, out jsonContent))
                    {
                        try
                        {
                            tlcDevice = CreatePairedTlcDeviceFromJson(jsonContent);
                        }
                        catch (JsonException jsonEx)
                        {
                            Mvx.TaggedTrace(MvxTagTrace, "Parsing json failed: {0}", jsonEx.Message);
                        }
                    }

                    return tlcDevice;
                }
            });
        }

        /// <summary>
        /// Lists the device files in the folder; leftover temp files are skipped, and so are files
        /// that fail to parse, which are logged.
        /// </summary>
        public Task<IList<PairedTlcDevice>> GetAllCachedTlcDevices()
        {
            return Task.Run(() =>
            {
                lock (_fileLock)
                {
                    IList<PairedTlcDevice> pairedTlcDevices = new List<PairedTlcDevice>();

                    if (_fileStore.FolderExists(Folder))
                    {
                        var fileList = _fileStore.GetFilesIn(Folder);

                        foreach (var file in fileList)
                        {
                            // GetFileName strips any directory part before the prefix check.
                            // Because "temp_tlc_device_" does not start with "tlc_device_",
                            // leftover temp files fail this ordinal comparison and are skipped.
                            if (!System.IO.Path.GetFileName(file).StartsWith(FilePrefix, StringComparison.Ordinal))
                            {
                                continue;
                            }

                            string jsonContent;
                            if (_fileStore.TryReadTextFile(file, out jsonContent))
                            {
                                try
                                {
                                    var tlcDevice = CreatePairedTlcDeviceFromJson(jsonContent);
                                    pairedTlcDevices.Add(tlcDevice);
                                }
                                catch (JsonException jsonEx)
                                {
                                    Mvx.TaggedTrace(MvxTagTrace, "Parsing json failed: {0}", jsonEx.Message);
                                }
                            }
                        }
                    }

                    return pairedTlcDevices;
                }
            });
        }

        /// <summary>
        /// Signal strength is reset because a value read from disk is stale; only a live scan
        /// should report one. An empty file holds no device and fails as invalid JSON does.
        /// </summary>
        private PairedTlcDevice CreatePairedTlcDeviceFromJson(string json)
        {
            var tlcDevice = JsonConvert.DeserializeObject<PairedTlcDevice>(json);
            if (tlcDevice == null)
            {
                throw new JsonSerializationException("The file holds no device.");
            }

            tlcDevice.SignalStrength = SignalStrength.NoSignal;
            return tlcDevice;
        }
    }
}
