using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace Elronia.Tests
{
    /// <summary>
    /// One phone for the tests that talk to the chat server: the app's assemblies loaded in their own
    /// AssemblyLoadContext (the app keeps its state in statics), with a user of the given type (ChatUser or one
    /// derived from it) made in it. The test calls the user's methods by name, with plain values.
    /// </summary>
    sealed class Peer
    {
        sealed class UserContext : AssemblyLoadContext
        {
            public UserContext(string name) : base(name) { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly object _user;

        public Peer(string name, Type userType = null)
        {
            userType ??= typeof(ChatUser);
            var assembly = new UserContext(name).LoadFromAssemblyPath(userType.Assembly.Location);
            _user = Activator.CreateInstance(assembly.GetType(userType.FullName));
        }

        public object Call(string method, params object[] args) => _user.GetType().GetMethod(method).Invoke(_user, args);

        public string Text(string method, params object[] args) => (string)Call(method, args);

        public void WaitFor(string method, params object[] args)
        {
            for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; Thread.Sleep(100))
                if ((bool)Call(method, args)) return;
            Assert.Fail(method + "(" + string.Join(", ", args) + ") stayed false");
        }
    }
}
