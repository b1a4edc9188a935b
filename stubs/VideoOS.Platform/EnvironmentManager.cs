// Stand-in for the Smart Client's SDK: the host's log and its message bus between plug-in parts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum EnvironmentType
    {
        SmartClient
    }

    public class EnvironmentManager
    {
        private class Registration
        {
            internal MessageReceiver Receiver;
            internal MessageIdFilter Filter;
        }

        private readonly List<Registration> _registrations = new List<Registration>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.SmartClient;

        public void Log(bool error, string source, string text)
        {
            // Writes to standard error, unlike the SDK, which writes to the Smart Client's log.
            Console.Error.WriteLine((error ? "Error " : "Info ") + source + ": " + text);
        }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = new Registration { Receiver = receiver, Filter = filter };
            lock (_registrations)
                _registrations.Add(registration);
            return registration;
        }

        public void UnRegisterReceiver(object token)
        {
            lock (_registrations)
                _registrations.Remove(token as Registration);
        }

        public Collection<object> SendMessage(Message message)
        {
            List<Registration> registrations;
            lock (_registrations)
                registrations = new List<Registration>(_registrations);

            var answers = new Collection<object>();
            foreach (Registration registration in registrations)
            {
                if (registration.Filter.MessageId != message.MessageId)
                    continue;
                object answer = registration.Receiver(message, null, null);
                if (answer != null)
                    answers.Add(answer);
            }
            return answers;
        }
    }
}
