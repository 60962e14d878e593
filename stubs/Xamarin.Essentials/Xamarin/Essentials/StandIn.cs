// The stand-in's own controls (no such type in Xamarin.Essentials): where the app's data lives, whether the phone is
// online, the requests the app made of other apps and of the phone, and the answers a run queues for them. With no
// answer queued a request is cancelled or not granted.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;

namespace Xamarin.Essentials
{
    public static class StandIn
    {
        public const string DataDirectoryVariable = "TELTAVIA_DATA_DIR";

        private static readonly ConcurrentQueue<Request> RequestQueue = new ConcurrentQueue<Request>();
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<object>> AnswerQueues = new ConcurrentDictionary<string, ConcurrentQueue<object>>();
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        /// <summary>The app's data folder: TELTAVIA_DATA_DIR when set, else "data" beside the app. Read on each use.</summary>
        public static string DataDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                return string.IsNullOrEmpty(directory) ? Path.Combine(AppContext.BaseDirectory, "data") : directory;
            }
        }

        /// <summary>The phone's network; setting another value raises Connectivity.ConnectivityChanged.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (_networkAccess == value)
                    return;
                _networkAccess = value;
                Connectivity.OnConnectivityChanged(new ConnectivityChangedEventArgs(value));
            }
        }

        /// <summary>Every request made, in order, e.g. ("Sms.ComposeAsync", the SmsMessage).</summary>
        public static IReadOnlyList<Request> Requests => RequestQueue.ToList();

        /// <summary>Queues the answer the next request of the API gets, e.g. Answer("Contacts.PickContactAsync", contact),
        /// Answer("Permissions.RequestAsync", PermissionStatus.Granted), Answer("Launcher.CanOpenAsync", true).</summary>
        public static void Answer(string api, object answer)
        {
            AnswerQueues.GetOrAdd(api, _ => new ConcurrentQueue<object>()).Enqueue(answer);
        }

        internal static void Record(string api, object argument, bool shown = true)
        {
            RequestQueue.Enqueue(new Request(api, argument));
            if (shown)
                ActivityLauncher.Print("[request] " + api + (argument != null ? " " + argument : ""));
        }

        internal static T NextAnswer<T>(string api, T none)
        {
            return AnswerQueues.TryGetValue(api, out var queue) && queue.TryDequeue(out var answer) && answer is T value ? value : none;
        }

        public sealed class Request
        {
            internal Request(string api, object argument)
            {
                Api = api;
                Argument = argument;
            }

            public string Api { get; }

            public object Argument { get; }
        }
    }
}
