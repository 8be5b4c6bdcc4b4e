using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Licensing.Interfaces;

namespace CompactForIA.MAUI.Services.Licensing.Platforms;

/// <summary>
/// Device identifier implementation for macOS (Catalyst)
/// Uses hardware UUID and serial number for unique device identification
/// </summary>
[SupportedOSPlatform("maccatalyst")]
public class MacDeviceIdentifier : IDeviceIdentifier
{
    /// <summary>
    /// Caching keeps the ID stable even if hardware probing later returns different output.
    /// </summary>
    private readonly string _deviceIdCacheFile;
    
    public MacDeviceIdentifier()
    {
        // Store device ID cache in MAUI app's data directory
        _deviceIdCacheFile = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, ".deviceid.cache");
    }
    
    /// <summary>
    /// Returns a readable, non-blank cached ID. Otherwise it derives a new ID and tries to cache
    /// it.
    /// </summary>
    public string GetDeviceId()
    {
        // Try to load from cache first
        if (File.Exists(_deviceIdCacheFile))
        {
            // A failed read falls through to regeneration instead of propagating.
            try
            {
                var cachedId = File.ReadAllText(_deviceIdCacheFile).Trim();
                if (!string.IsNullOrWhiteSpace(cachedId))
                {
                    return cachedId;
                }
            }
            catch
            {
                // If cache is corrupted, regenerate
            }
        }
        
        // Generate new device ID
        var deviceId = GenerateDeviceId();
        
        // Store for future use
        try
        {
            var directory = Path.GetDirectoryName(_deviceIdCacheFile);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // If the write fails the ID is still returned, and it is regenerated on the next call.
            File.WriteAllText(_deviceIdCacheFile, deviceId);
        }
        catch
        {
            // If we can't cache it, still return the generated ID
        }
        
        return deviceId;
    }
    
    /// <summary>
    /// The ID is Base64 of a SHA-256 hash, so 32 bytes give 44 characters.
    /// </summary>
    private static string GenerateDeviceId()
    {
        try
        {
            // Get hardware UUID from system_profiler
            var hardware = ExecuteCommand("system_profiler", "SPHardwareDataType");
            
            var identifiers = new List<string>
            {
                // Hardware UUID (most reliable on macOS)
                ParseField(hardware, "Hardware UUID:", "UUID:"),
                // Serial Number (additional uniqueness)
                ParseField(hardware, "Serial Number"),
                // Machine name as fallback component
                Environment.MachineName
            };
            
            // Empty fields are dropped, so if the probe yields nothing only the machine name is
            // hashed.
            var combined = string.Join("|", identifiers.Where(s => !string.IsNullOrEmpty(s)));
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
            return Convert.ToBase64String(hash);
        }
        catch
        {
            // Fallback: Use machine identifiers available in Catalyst
            var fallback = $"{Environment.MachineName}|{Environment.UserName}";
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(fallback));
            return Convert.ToBase64String(hash);
        }
    }
    
    /// <summary>
    /// Returns the text after the last colon on the first line containing any label, or empty. For
    /// example, "Serial Number (system): X" gives "X".
    /// </summary>
    private static string ParseField(string output, params string[] labels)
    {
        try
        {
            var lines = output.Split('\n');
            foreach (var line in lines)
            {
                foreach (var label in labels)
                {
                    if (line.Contains(label))
                    {
                        // Extract value after the label
                        var parts = line.Split(':');
                        if (parts.Length > 1)
                        {
                            return parts[^1].Trim();
                        }
                    }
                }
            }
        }
        catch
        {
            // Silent error handling
        }
        return string.Empty;
    }
    
    private static string ExecuteCommand(string command, string arguments)
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            if (process != null)
            {
                // An async read lets the wait be bounded, where a synchronous read could block
                // indefinitely.
                var task = process.StandardOutput.ReadToEndAsync();
                
                // 5 seconds timeout
                if (task.Wait(TimeSpan.FromSeconds(5)))
                {
                    process.WaitForExit(1000);
                    return task.Result;
                }
                else
                {
                    // On timeout the process is killed and any Kill error is ignored.
                    try { process.Kill(); } catch { }
                    return task.IsCompleted ? task.Result : string.Empty;
                }
            }
        }
        catch
        {
            // Silent error handling
        }
        // Any failure gives empty output, which ParseField turns into empty fields.
        return string.Empty;
    }
}
