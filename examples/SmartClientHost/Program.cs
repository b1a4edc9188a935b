// Does the Smart Client's part for the plug-in, and none of the plug-in's own work: loads SyvaNexDefinition
// and its parts, answers the side panel's camera and timeline requests, shows the task panel, and closes
// the parts when its window closes.
using System;
using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Util;
using SyvaNex;

namespace SmartClientHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var app = new Application(); // the plug-in's pack URI needs one
            var definition = new SyvaNexDefinition();
            definition.Init();
            foreach (BackgroundPlugin backgroundPlugin in definition.BackgroundPlugins)
                backgroundPlugin.Init();

            // The host's answers to the side panel: one camera, and the last two hours on the timeline.
            var camera = new Item { FQID = new FQID(), Name = "Camera 1" };
            Configuration.Instance.Add(camera);
            EnvironmentManager.Instance.RegisterReceiver((message, destination, source) => camera.FQID,
                new MessageIdFilter(MessageId.SmartClient.GetSelectedCameraRequest));
            EnvironmentManager.Instance.RegisterReceiver((message, destination, source) => new TimeInterval { StartTime = DateTime.UtcNow.AddHours(-2), EndTime = DateTime.UtcNow },
                new MessageIdFilter(MessageId.SmartClient.GetTimelineSelectedIntervalRequest));

            // The host's task panel: one entry per task, a click sends the entry's button.
            var tasks = new StackPanel();
            EnvironmentManager.Instance.RegisterReceiver((message, destination, source) =>
            {
                var data = (SmartClientMessageData)message.Data;
                tasks.Dispatcher.BeginInvoke(new Action(() => ShowTask(tasks, data)));
                return null;
            }, new MessageIdFilter(MessageId.SmartClient.SmartClientMessageCommand));

            var sidePanel = definition.SidePanelPlugins[0].GenerateWpfUserControl();
            sidePanel.Init();
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.PlaybackCurrentTimeIndication));
            definition.SettingsPanelPlugins[0].Init();
            var settingsPanel = definition.SettingsPanelPlugins[0].GenerateUserControl();

            var panels = new StackPanel { Orientation = Orientation.Horizontal };
            panels.Children.Add(sidePanel);
            panels.Children.Add(settingsPanel);
            panels.Children.Add(tasks);
            var window = new Window { Title = definition.Name, Content = new ScrollViewer { Content = panels } };
            window.Closed += (sender, e) =>
            {
                sidePanel.Close();
                foreach (BackgroundPlugin backgroundPlugin in definition.BackgroundPlugins)
                    backgroundPlugin.Close();
                definition.Close();
            };
            app.Run(window);
        }

        private static void ShowTask(StackPanel tasks, SmartClientMessageData data)
        {
            Button entry = null;
            foreach (Button shown in tasks.Children)
                if (((SmartClientMessageData)shown.Tag).MessageId == data.MessageId)
                    entry = shown;
            if (entry == null)
            {
                entry = new Button { HorizontalContentAlignment = HorizontalAlignment.Left };
                entry.Click += (sender, e) =>
                {
                    var clicked = (SmartClientMessageData)((Button)sender).Tag;
                    if (!string.IsNullOrEmpty(clicked.ButtonText))
                        EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SmartClientMessageButtonClickedIndication, clicked.MessageId));
                };
                tasks.Children.Add(entry);
            }
            entry.Tag = data;
            entry.Content = $"{data.TaskState}  {data.TaskProgress:P0}  {data.Message}  {data.ButtonText}";
        }
    }
}
