/*
 * Covers two startup paths: parsing command-line arguments into StartupOptions, and passing a URI
 * from a second SingletonManager to the callback of the first one with the same name. The parsing
 * test checks given values, the defaults for an empty argument list, and that malformed input is
 * skipped without throwing.
 */
using System;
using System.Threading;
using NUnit.Framework;
using ObleTor.Clients.Windows.Ui;

namespace ObleTor.Tests.Ui
{
    [TestFixture]
    public class StartupTests
    {
        [Test]
        public void StartupOptionsParseTheArguments()
        {
            var options = new StartupOptions(new[] { "--server", "http://127.0.0.1:8080/", "--wipe", "--name", "Other", "obletor://open?path=/a" });

            Assert.AreEqual(new Uri("http://127.0.0.1:8080/"), options.Server);
            Assert.IsTrue(options.WipeAll);
            Assert.AreEqual("Other", options.ApplicationName);
            Assert.AreEqual(new Uri("obletor://open?path=/a"), options.OpenUri);

            var defaults = new StartupOptions(new string[0]);
            Assert.AreEqual("ObleTor", defaults.ApplicationName);
            Assert.IsNull(defaults.Server);
            Assert.IsFalse(defaults.WipeAll);
            Assert.IsNull(defaults.OpenUri);


            // A positional argument that is not a URI gives no OpenUri, and a trailing --name with
            // no value keeps the default name, while the earlier --wipe still counts.
            var unknown = new StartupOptions(new[] { "not a uri", "--wipe", "--name" });
            Assert.IsTrue(unknown.WipeAll);
            Assert.IsNull(unknown.OpenUri);
            Assert.AreEqual("ObleTor", unknown.ApplicationName);
            Assert.IsNull(new StartupOptions(new[] { "--server" }).Server);
        }

        [Test]
        public void ASecondInstanceHandsItsUriToTheFirst()
        {
            // A fresh GUID in the name keeps other running copies and earlier runs from already
            // owning it.
            var name = "Test" + Guid.NewGuid().ToString("N");
            Uri received = null;
            var arrived = new ManualResetEventSlim();
            using (var first = new SingletonManager(name, uri => { received = uri; arrived.Set(); }))
            using (var second = new SingletonManager(name, uri => Assert.Fail("the second copy does not listen")))
            {
                Assert.IsTrue(first.IsFirstInstance);
                Assert.IsFalse(second.IsFirstInstance);

                second.ActivateOriginalInstance(new Uri("obletor://open?path=/Reports"));

                // The URI is waited for with a timeout, and received is read only after the event
                // is set.
                Assert.IsTrue(arrived.Wait(TimeSpan.FromSeconds(10)));
                Assert.AreEqual(new Uri("obletor://open?path=/Reports"), received);
            }
        }
    }
}
