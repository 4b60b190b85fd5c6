using System;
using System.Threading;
using TeamsWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeamsWizard.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void StartWithNoFirstInstanceRunning_IsFirst()
        {
            SingleInstance instance = new SingleInstance("TeamsWizardTest" + Guid.NewGuid().ToString("N"));

            Assert.True(instance.IsFirstInstance);
        }

        [Fact]
        public void LaterInstance_HandsItsArgumentsToTheFirst()
        {
            // A fresh name per test keeps earlier tests and any running app from already holding
            // the first instance.
            string name = "TeamsWizardTest" + Guid.NewGuid().ToString("N");
            SingleInstance first = new SingleInstance(name);
            string received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            first.ArgumentsReceived += (sender, e) => { received = e.Data; done.Set(); };

            SingleInstance later = new SingleInstance(name);
            later.SendArguments(new[] { "tel:+41441234567", "/dial" });

            Assert.False(later.IsFirstInstance);
            // The event may arrive on another thread, so wait, with a 5000 ms bound so a lost
            // message fails instead of hanging.
            Assert.True(done.Wait(5000));
            // The arguments arrive joined by single spaces.
            Assert.Equal("tel:+41441234567 /dial", received);
        }
    }
}
