using System;
using Xunit;
using ZLib;

namespace Tests
{
    public class SingletonCalc : MarshalByRefObject
    {
        public int Calls;
        public int Add(int a, int b) { Calls++; return a + b; }
    }

    public class FreshCalc : MarshalByRefObject
    {
        public static int Instances;
        public FreshCalc() { Instances++; }
        public string Echo(string s, int n) { return s + n; }
        public object Kind(object o) { return o.GetType().Name; }
    }

    public class NoDefaultConstructor : MarshalByRefObject
    {
        public NoDefaultConstructor(int x) { }
        public int Get() { return 1; }
    }

    public class Thrower : MarshalByRefObject
    {
        public int Boom(int n) { throw new Exception("boom " + n); }
    }

    public class LoginGuarded : MarshalByRefObject
    {
        public static int Calls;
        public int Touch() { return ++Calls; }
    }

    public interface IGreeter { string Greet(string name); }

    public class Greeter : IGreeter
    {
        string greeting;
        public Greeter(string greeting) { this.greeting = greeting; }
        public string Greet(string name) { return greeting + name; }
    }

    public class RpcTests
    {
        [Fact]
        public void ProxyCallsRunOnTheServerWithTheirTypes()
        {
            var single = new SingletonCalc();
            BaseComm.RegisterSingleton(single);
            int port;
            var server = Net.StartServer(out port);
            var client = Net.Connect(port);
            try
            {
                var calc = (SingletonCalc)client.CreateProxy(typeof(SingletonCalc));
                Assert.Equal(5, calc.Add(2, 3));
                Assert.Equal(1, single.Calls);

                int before = FreshCalc.Instances;
                var fresh = (FreshCalc)client.CreateProxy(typeof(FreshCalc));
                Assert.Equal("a7", fresh.Echo("a", 7));
                Assert.Equal("Int32", fresh.Kind(5));
                Assert.Equal("String", fresh.Kind("5"));
                Assert.Equal(before + 1, FreshCalc.Instances);

                // Greeter has no default constructor: only the registered instance can answer.
                BaseComm.RegisterSingleton(new Greeter("hi "));
                var greeter = (IGreeter)client.CreateProxy(typeof(IGreeter));
                Assert.Equal("hi bob", greeter.Greet("bob"));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void CallTheServerCannotServeFailsAtOnce()
        {
            int port;
            var server = Net.StartServer(out port);
            var client = Net.Connect(port);
            try
            {
                var proxy = (NoDefaultConstructor)client.CreateProxy(typeof(NoDefaultConstructor));
                var start = DateTime.Now;
                var e = Assert.ThrowsAny<Exception>(() => proxy.Get());
                Assert.Equal("RemoteCallException", e.GetType().Name);
                Assert.Contains(typeof(NoDefaultConstructor).FullName, e.Message);
                Assert.True((DateTime.Now - start).TotalSeconds < 5);

                var thrower = (Thrower)client.CreateProxy(typeof(Thrower));
                e = Assert.ThrowsAny<Exception>(() => thrower.Boom(3));
                Assert.Equal("RemoteCallException", e.GetType().Name);
                Assert.Equal("boom 3", e.Message);
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }
    }
}
