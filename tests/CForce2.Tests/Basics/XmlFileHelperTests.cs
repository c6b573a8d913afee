using System;
using System.Collections.Generic;
using System.IO;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Basics
{
    public class XmlFileHelperTests
    {
        [Fact]
        public void ObjectIsWrittenAndReadBackAndABadFileRaisesAMessage()
        {
            string folder = Path.Combine(Path.GetTempPath(), "basics-xml-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "sub", "plan.xml");
            var messages = new List<CustomMessageBoxEventArgs>();
            EventHandler<CustomMessageBoxEventArgs> handler = (s, e) => { if (e.Message.Contains(folder)) messages.Add(e); };
            CmostRootObject.CustomMessageRequested += handler;
            // a main window's view model made by an earlier test hands the messages on to its message box
            using var box = CForce2.ViewModels.Interactions.ShowMessage.RegisterHandler(c => c.SetOutput(System.Reactive.Unit.Default));
            try
            {
                Assert.True(XmlFileHelper.DirectoryExistence(Path.GetDirectoryName(file)));
                var plan = new TestPlan { Name = "Plan" };
                plan.Wells.Add(new TestWell { Name = "W001", Rate = 12.5 });
                // a longer document first, so the shorter one must truncate the file
                Assert.True(XmlFileHelper.WriteObjectToFile(new string('x', 5000), file, "first"));
                Assert.True(XmlFileHelper.WriteObjectToFile(plan, file, "Saving plan"));
                TestPlan read = XmlFileHelper.ReadObjectFromFile<TestPlan>(file);
                Assert.Equal(("Plan", plan.Guid, "W001", 12.5), (read.Name, read.Guid, read.Wells[0].Name, read.Wells[0].Rate));

                File.WriteAllText(file, "<TestPlan><Name>broken");
                Assert.Null(XmlFileHelper.ReadObjectFromFile<TestPlan>(file));
                Assert.Null(XmlFileHelper.ReadObjectFromFile<TestPlan>(file + ".missing"));

                // the target is a folder: the write fails and the message names the file
                Assert.False(XmlFileHelper.WriteObjectToFile(plan, folder, "Saving plan"));
                CustomMessageBoxEventArgs message = Assert.Single(messages);
                Assert.Equal("Saving plan\nCannot access file '" + folder + "'.", message.Message);
                Assert.Equal((CmostMessageTypes.Information, MessageButtons.Ok), (message.MessageType, message.ButtonType));
            }
            finally
            {
                CmostRootObject.CustomMessageRequested -= handler;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
