/*
 * Client for a local job service reached over gRPC at a fixed localhost address, held as one
 * lazily created instance shared by the process. ConnectToNest treats a named global mutex as the
 * sign that the service is up; when the mutex is absent, it starts the service executable from
 * this assembly's folder. The job methods turn job-service types into gRPC requests and map the
 * replies back. AddJob also derives the executable's install path from its file name and scans the
 * input dat file for a referenced parent file.
 */
using System.Diagnostics;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.JobService.Interfaces;
using cmostx.connections.bees;
using Grpc.Net.Client;

namespace cmostx.connections.legacy;

public sealed class NestAgent
{
    private static NestAgent? agent;
    private static readonly object agentLock = new object();
    private readonly GrpcChannel channel;
    private readonly Nest.NestClient nestClient;

    /// <summary>
    /// Private, so ConnectToNest is the only way to get an instance; every call reuses the one
    /// channel.
    /// </summary>
    private NestAgent()
    {
        channel = GrpcChannel.ForAddress("http://localhost:5890");
        nestClient = new Nest.NestClient(channel);
    }

    public static NestAgent? ConnectToNest()
    {
        // The lock stops two threads from both launching the service or both creating an agent.
        lock (agentLock)
        {
            // Check if the service is running
            if (!Mutex.TryOpenExisting("Global\\CmostNestServiceByCMGL", out var serviceMutex))
            {
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Process.Start can return null under shell execution, hence the null-conditional
                // Dispose; disposing only releases the handle and leaves the service running.
                Process.Start(new ProcessStartInfo
                    {
                        FileName = Path.Combine(path, "cmostx.connections.bees.exe"),
                        UseShellExecute = true,
                        CreateNoWindow = false
                    }
                )?.Dispose();
            }
            // Only the mutex's existence matters, so an opened handle is released at once; when
            // none was opened, the variable is null.
            serviceMutex?.Dispose();

            if (agent == null)
            {
                agent = new NestAgent();
            }

            return agent;
        }
    }

    public SchedulerInfo[] GetAllSchedulerInfo()
    {
        var schedulerInfo = new SchedulerInfo
        {
            Name = "Local",
            Type = "Local Nest",
            Address = Environment.MachineName + ": " + channel.Target,
            AddlSubmitSwitches = string.Empty
        };
        return new[] { schedulerInfo };
    }

    public JobStatusInfo AddJob(JobSubmitInfo submitInfo)
    {
        // This variable must be set, because Path.Combine below throws on null.
        var syvoliaHome = Environment.GetEnvironmentVariable(Constants.SYVOLIAHome);
        // ExeFile must follow the "mx202310.exe" style layout: a two-letter prefix, four digits
        // of major and two of minor, as in "gm202310.exe" giving version "2023.10". A shorter name
        // throws here or in Substring.
        var simulator = submitInfo.ExeFile[..2] switch
        {
            "mx" => "IMEX",
            "gm" => "GEM",
            "st" => "STARS",
            _ => throw new NotImplementedException()
        };
        var version = submitInfo.ExeFile.Substring(2, 4) + "." + submitInfo.ExeFile.Substring(6, 2);
        // Assumes the install layout SYVOLIA_HOME\SIMULATOR\version\Win_x64\EXE.
        var exeFile = Path.Combine(syvoliaHome, simulator, version, "Win_x64", "EXE", submitInfo.ExeFile);
        // A parent found in the dat file is sent with both its written path and its resolved path;
        // both are empty strings when none is found.
        var (parentName, parentFullPath) = getParentArguments(submitInfo.InputFile);
        var request = new AddJobRequest
        {
            ExeFullPath = exeFile,
            DatFullPath = submitInfo.InputFile,
            Parent = parentName,
            ParentFullPath = parentFullPath,
            ProcessorsRequired = submitInfo.ProcessorsRequired,
            AdditionalSwitches = submitInfo.AddlCmdLineSwitches
        };
        // Blocking gRPC call; the returned status carries only the new job ID.
        var jobIdentifier = nestClient.AddJob(request);
        return new JobStatusInfo
        {
            ID = jobIdentifier.JobID,
        };
    }

    public JobStatusInfo GetJobStatusInfo(int id)
    {
        var jobIdentifier = new JobIdentifier { JobID = id };
        var status = nestClient.GetJobStatus(jobIdentifier);
        // Started maps to Running, Killed to Error, Failed to FinishedWithError and Error to
        // LauncherDatabaseError; an unrecognised value throws.
        var jobStatus = (JobStatusProto)status.Status switch
        {
            JobStatusProto.Queued => JobStatus.Queued,
            JobStatusProto.Started => JobStatus.Running,
            JobStatusProto.Killed => JobStatus.Error,
            JobStatusProto.Finished => JobStatus.Finished,
            JobStatusProto.Failed => JobStatus.FinishedWithError,
            JobStatusProto.Error => JobStatus.LauncherDatabaseError,
            _ => throw new NotImplementedException()
        };

        // Protobuf timestamps convert to UTC DateTime values, matching the Zulu fields.
        return new JobStatusInfo
        {
            ExecutingComputer = status.ExecutingComputer,
            Status = jobStatus,
            StatusMessage = status.StatusMessage,
            ZuluTimeStarted = status.TimeStarted.ToDateTime(),
            ZuluTimeFinished = status.TimeFinished.ToDateTime(),
        };
    }

    public void KillImmediately(int id)
    {
        var jobIdentifier = new JobIdentifier { JobID = id };
        nestClient.KillImmediately(jobIdentifier);
    }

    public void ClearJobRecord(int id, bool writeFile)
    {
        var jobIdentifier = new JobIdentifier { JobID = id };
        nestClient.ClearJobRecord(jobIdentifier);
    }

    public int OverwritePhysicalCores(int ncores)
    {
        var request = new OverwriteCoresRequest()
        {
            NCoresNew = ncores
        };
        var response = nestClient.OverwritePhysicalCores(request);
        return response.NCoresOld;
    }

    private static (string, string) getParentArguments(string datFullPath)
    {
        const int maxLineNumber = 999;
        // ReadWrite sharing lets the file be read while another process has it open for writing;
        // at most 999 lines are scanned.
        using var datFile = new FileStream(datFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new StreamReader(datFile);
        var lines = new List<string>();
        for (var i = 0; i < maxLineNumber; i++)
        {
            var line = reader.ReadLine();
            if (line == null)
            {
                break;
            }

            lines.Add(line);
        }

        // Each line is trimmed and cut from "**" onward, then loses one leading '*' so that
        // "*FILENAME" and "FILENAME" match alike; a line starting with "**" becomes empty.
        for (var i = 0; i < lines.Count; i++)
        {
            lines[i] = lines[i].Trim();
            var iCommentStart = lines[i].IndexOf("**");
            if (iCommentStart >= 0)
            {
                lines[i] = lines[i].Remove(iCommentStart);
                lines[i] = lines[i].Trim();
            }

            if (lines[i].Length >= 1 && lines[i][0] == '*')
            {
                lines[i] = lines[i].Remove(0, 1);
            }
        }

        var path = string.Empty;
        for (var i = 0; i < lines.Count; i++)
        {
            if (lines[i].StartsWith("FILENAME", StringComparison.OrdinalIgnoreCase))
            {
                // An empty separator array splits on whitespace; upper-casing makes the keyword
                // checks ignore case, while the path is later taken from the unchanged line.
                var tokens = lines[i].Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries);
                tokens = Array.ConvertAll(tokens, token => token.ToUpperInvariant());
                // StartsWith also accepts longer words such as "FILENAMEX", so the first token is
                // checked exactly.
                if (tokens[0] == "FILENAME" || tokens[0] == "FILENAMES")
                {
                    var found = false;
                    // The search runs from the second token to the next-to-last one, so something
                    // must follow the keyword: "*FILENAMES *INDEX-IN 'base.irf'" gives three
                    // tokens, and j checks only index 1, which matches.
                    for (var j = 1; j <= tokens.Length - 2; j++)
                    {
                        if (tokens[j] == "INDEX-IN" || tokens[j] == "*INDEX-IN" ||
                            tokens[j] == "SR3-IN" || tokens[j] == "*SR3-IN")
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        path = DatasetReader.GetFirstQuotedString(lines[i]);
                        break;
                    }
                }
            }
        }

        if (string.IsNullOrEmpty(path))
        {
            return (string.Empty, string.Empty);
        }

        var startFolder = Path.GetDirectoryName(datFullPath);
        // A relative path resolves against the dat file's folder, so "base.irf" beside
        // "C:\run\case.dat" becomes "C:\run\base.irf"; a rooted path stays where it points.
        var fullPath = Path.GetFullPath(path, startFolder);
        return (path, fullPath);
    }
}
