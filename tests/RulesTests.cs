/*
 * Tests load the program through the static Machine helpers and reach its members by name, so
 * private methods and event handlers can be called directly. The tests cover how binding names map
 * to address schemes and binding types, folder copying with and without overwrite, the host's log
 * file, and how unhandled errors are listed.
 */
namespace PriviTix.Tests
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Xunit;
    using static Machine;

    public class RulesTests
    {
        /// <summary>
        /// The BasicHttp and NetTcp cases expect 4242 and 4343 rather than int.MaxValue, and an
        /// unknown name such as "other" falls back to an http address with BasicHttpBinding.
        /// </summary>
        [Theory]
        [InlineData("netnamedpipe", "net.pipe://", typeof(NetNamedPipeBinding), int.MaxValue)]
        [InlineData("BasicHttp", "http://", typeof(BasicHttpBinding), 4242)]
        [InlineData("wshttp", "https://", typeof(WSHttpBinding), int.MaxValue)]
        [InlineData("nettcp", "net.tcp://", typeof(NetTcpBinding), 4343)]
        [InlineData("other", "http://", typeof(BasicHttpBinding), 4242)]
        public void EachBindingNameHasItsSchemeAndASoapBindingFromConfigIsPreferred(string name, string scheme, Type type, long maxReceivedMessageSize)
        {
            // The third slot starts as null and is checked after the call, so the call must write
            // the full address back into the array.
            var arguments = new object[] { name, "localhost:1/Service/", null };

            var binding = (Binding)Call(Load(), "GetCurrentBinding", arguments);

            Assert.Equal(scheme + "localhost:1/Service/", arguments[2]);
            Assert.IsType(type, binding);
            // The size is read by reflection because the Binding base type has no
            // MaxReceivedMessageSize property.
            Assert.Equal(maxReceivedMessageSize, type.GetProperty("MaxReceivedMessageSize").GetValue(binding));
        }

        [Fact]
        public void CopyFolderKeepsExistingFilesUnlessToldToOverwrite()
        {
            string source = Directory.CreateDirectory(Temp + "/copy/source").FullName, target = Temp + "/copy/target";
            File.WriteAllText(source + "/kept.xml", "new");
            File.WriteAllText(source + "/added.xml", "added");
            Directory.CreateDirectory(target);
            File.WriteAllText(target + "/kept.xml", "old");
            Tester tester = Load();

            // Here kept.xml must keep "old" while added.xml is still copied; the second call then
            // overwrites it with "new".
            Call(tester, "CopyFolder", source + "\\", target, false);
            Assert.Equal("old", File.ReadAllText(target + "/kept.xml"));
            Assert.Equal("added", File.ReadAllText(target + "/added.xml"));

            Call(tester, "CopyFolder", source + "\\", target, true);
            Assert.Equal("new", File.ReadAllText(target + "/kept.xml"));
        }

        [Fact]
        public void TheHostLogsInDetailWhenDetailedLogIsSet()
        {
            Diagnose(tester =>
            {
                // Deleting the log first means the assertion reads only what this start wrote.
                File.Delete(Folder + "/PriviTix.exe.Log");
                Start(tester);
                Assert.EndsWith(" - SWS Diagnostics Host starting..." + Environment.NewLine, File.ReadAllText(Folder + "/PriviTix.exe.Log"));

                // With logging turned off, the message must not reach the file.
                Helper.LoggingEnabled = false;
                Helper.LogMessage("Not logged");
                Assert.DoesNotContain("Not logged", File.ReadAllText(Folder + "/PriviTix.exe.Log"));
            });
        }

        [Fact]
        public void UnhandledErrorsOnAnyThreadAreListedAsErrors()
        {
            Tester tester = Load();

            System.Windows.Forms.Application.OnThreadException(new InvalidOperationException("Failed on the form's thread"));
            Call(tester, "CurrentDomain_UnhandledException", null, new UnhandledExceptionEventArgs(new InvalidOperationException("Failed on another thread"), false));

            // Both errors are expected as the second and third entries.
            Assert.Contains("Application_ThreadException", Lines(tester)[1]);
            Assert.Contains("Failed on the form's thread", Lines(tester)[1]);
            Assert.Contains("CurrentDomain_UnhandledException", Lines(tester)[2]);
            Assert.Contains("Failed on another thread", Lines(tester)[2]);
            // Both error entries share image index 2, and the first entry uses index 0.
            Assert.Equal(new[] { 0, 2, 2 }, System.Linq.Enumerable.Select(Items(tester), item => item.ImageIndex));
        }
    }
}
