// Stand-in for the job scheduler service ("Nest") that cmostx.connections' NestAgent reaches over gRPC at
// localhost:5890: it runs each submitted job as a local process of the given executable and dataset and
// reports its status with the codes of cmostx.connections.bees.JobStatusProto.
using System.Collections.Concurrent;
using System.Diagnostics;
using cmostx.connections.bees;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

using var mutex = new Mutex(true, "Global\\CmostNestServiceByCMGL", out var created);
if (!created) return;
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, 5890,
    o => o.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http2));
builder.Services.AddGrpc();
builder.Services.AddSingleton<NestService>();
var app = builder.Build();
app.MapGrpcService<NestService>();
app.Run();

class Job
{
    public Process Process;
    public int Status;
    public string Message = string.Empty;
    public DateTime Started, Finished;
}

class NestService : Nest.NestBase
{
    // The status codes of cmostx.connections.bees.JobStatusProto.
    const int Queued = 0, Started = 1, Killed = 2, Finished = 3, Failed = 4, Error = 5;
    readonly ConcurrentDictionary<int, Job> jobs = new();
    int lastId, cores = Environment.ProcessorCount;

    public override Task<JobIdentifier> AddJob(AddJobRequest request, ServerCallContext context)
    {
        var id = Interlocked.Increment(ref lastId);
        var job = jobs[id] = new Job { Status = Queued, Started = DateTime.UtcNow };
        try
        {
            if (!File.Exists(request.DatFullPath))
                throw new FileNotFoundException($"Dataset not found: {request.DatFullPath}");
            var folder = Path.GetDirectoryName(request.DatFullPath);
            var info = new ProcessStartInfo(request.ExeFullPath) { WorkingDirectory = folder, RedirectStandardError = true };
            foreach (var a in new[] { "-f", request.DatFullPath, "-wd", folder }) info.ArgumentList.Add(a);
            if (request.ProcessorsRequired > 1) { info.ArgumentList.Add("-parasol"); info.ArgumentList.Add(request.ProcessorsRequired.ToString()); }
            foreach (var a in request.AdditionalSwitches.Split(' ', StringSplitOptions.RemoveEmptyEntries)) info.ArgumentList.Add(a);
            job.Process = new Process { StartInfo = info, EnableRaisingEvents = true };
            job.Process.Exited += (_, _) => Ended(job);
            job.Process.Start();
            job.Status = Started;
        }
        catch (Exception e)
        {
            job.Status = Error;
            job.Message = e.Message;
            job.Finished = DateTime.UtcNow;
        }
        return Task.FromResult(new JobIdentifier { JobID = id });
    }

    static void Ended(Job job)
    {
        var error = job.Process.StandardError.ReadToEnd().Trim();
        lock (job)
        {
            job.Finished = DateTime.UtcNow;
            if (job.Status == Killed) return;
            job.Status = job.Process.ExitCode == 0 ? Finished : Failed;
            job.Message = job.Process.ExitCode == 0 ? "Normal termination" : $"Exit code {job.Process.ExitCode}. {error}";
        }
    }

    Job Find(JobIdentifier id) => jobs.TryGetValue(id.JobID, out var job) ? job
        : throw new RpcException(new Status(StatusCode.NotFound, $"No job {id.JobID}"));

    public override Task<JobStatusResponse> GetJobStatus(JobIdentifier request, ServerCallContext context)
    {
        var job = Find(request);
        lock (job)
            return Task.FromResult(new JobStatusResponse
            {
                ExecutingComputer = Environment.MachineName,
                Status = job.Status,
                StatusMessage = job.Message,
                TimeStarted = Timestamp.FromDateTime(job.Started),
                TimeFinished = Timestamp.FromDateTime(job.Finished == default ? DateTime.UnixEpoch : job.Finished)
            });
    }

    public override Task<ActionResponse> KillImmediately(JobIdentifier request, ServerCallContext context)
    {
        var job = Find(request);
        lock (job)
        {
            if (job.Status != Started) return Task.FromResult(new ActionResponse { Success = false });
            job.Status = Killed;
            job.Message = "Killed on request";
        }
        job.Process.Kill(true);
        return Task.FromResult(new ActionResponse { Success = true });
    }

    public override Task<ActionResponse> ClearJobRecord(JobIdentifier request, ServerCallContext context) =>
        Task.FromResult(new ActionResponse { Success = jobs.TryRemove(request.JobID, out _) });

    public override Task<OverwriteCoresResponse> OverwritePhysicalCores(OverwriteCoresRequest request, ServerCallContext context) =>
        Task.FromResult(new OverwriteCoresResponse { NCoresOld = Interlocked.Exchange(ref cores, request.NCoresNew) });
}
