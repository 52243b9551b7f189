/*
 * Stands in for the message broker's queue client (Microsoft.Azure.ServiceBus namespace) over a
 * local folder, Path.Combine(connectionString, queueName): each *.json file is a message, its bytes
 * the body. Completing deletes the file; a message whose handler throws moves to failed/.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.ServiceBus
{
    /// <summary>Hands the messages of a queue folder to a handler.</summary>
    public class QueueClient
    {
        readonly string path, queue, failed;
        readonly ConcurrentDictionary<string, string> pending = new();
        readonly CancellationTokenSource stop = new();
        Task loop = Task.CompletedTask;

        public QueueClient(string connectionString, string queueName) =>
            Directory.CreateDirectory(failed = Path.Combine(path = Path.Combine(connectionString, queue = queueName), "failed"));

        /// <summary>Polls the folder every ~100 ms; files go in ordinal order, always one at a time.</summary>
        public void RegisterMessageHandler(Func<Message, CancellationToken, Task> handler, MessageHandlerOptions options) =>
            loop = Task.Run(() => Receive(handler, options));

        async Task Receive(Func<Message, CancellationToken, Task> handler, MessageHandlerOptions options)
        {
            while (!stop.IsCancellationRequested)
            {
                foreach (var file in Directory.GetFiles(path, "*.json").Order(StringComparer.Ordinal).TakeWhile(f => !stop.IsCancellationRequested))
                {
                    var message = new Message();
                    var token = message.SystemProperties.LockToken = Guid.NewGuid().ToString();
                    try
                    {
                        message.Body = File.ReadAllBytes(file);
                        pending[token] = file;
                        await handler(message, stop.Token);
                        if (options.AutoComplete)
                        {
                            await CompleteAsync(token);
                        }
                    }
                    catch (IOException) when (message.Body == null)
                    {
                    }
                    catch (Exception e)
                    {
                        if (pending.TryRemove(token, out _) && File.Exists(file))
                        {
                            File.Move(file, Path.Combine(failed, Path.GetFileName(file)), true);
                        }
                        await options.ExceptionReceivedHandler(new ExceptionReceivedEventArgs(e, "UserCallback", path, queue));
                    }
                }
                await Task.Delay(100);
            }
        }

        /// <summary>Deletes the message's file and forgets its lock token.</summary>
        public Task CompleteAsync(string lockToken)
        {
            if (pending.TryRemove(lockToken, out var file))
            {
                File.Delete(file);
            }
            return Task.CompletedTask;
        }

        /// <summary>Stops the loop and waits for it to end.</summary>
        public Task CloseAsync()
        {
            stop.Cancel();
            return loop;
        }
    }

    /// <summary>A received message: file bytes and lock token.</summary>
    public class Message
    {
        public byte[] Body { get; set; }
        public SystemPropertiesCollection SystemProperties { get; } = new();

        /// <summary>Broker-set properties.</summary>
        public class SystemPropertiesCollection
        {
            public string LockToken { get; internal set; }
        }
    }

    /// <summary>How messages are handled and failures reported.</summary>
    public class MessageHandlerOptions(Func<ExceptionReceivedEventArgs, Task> exceptionReceivedHandler)
    {
        public int MaxConcurrentCalls { get; set; } = 1;
        public bool AutoComplete { get; set; } = true;
        public Func<ExceptionReceivedEventArgs, Task> ExceptionReceivedHandler { get; } = exceptionReceivedHandler;
    }

    /// <summary>A failure while handling a message.</summary>
    public class ExceptionReceivedEventArgs(Exception exception, string action, string endpoint, string entityPath)
    {
        public Exception Exception { get; } = exception;
        public ExceptionReceivedContext ExceptionReceivedContext { get; } = new(action, endpoint, entityPath);
    }

    /// <summary>Where a failure happened.</summary>
    public class ExceptionReceivedContext(string action, string endpoint, string entityPath)
    {
        public string Action { get; } = action;
        public string Endpoint { get; } = endpoint;
        public string EntityPath { get; } = entityPath;
    }
}
