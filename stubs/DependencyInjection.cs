// Stand-in for the lab framework's DI container (NDVLab.LabFramework) and its [Register] attribute,
// built with the served package Autofac from every loaded type marked [Register].
using System;
using System.Linq;
using System.Reflection;
using Autofac;

namespace Autofac
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public bool Singleton { get; set; }
    }
}

namespace NDVLab.LabFramework
{
    public static class DependencyInjection
    {
        static IContainer container;

        /// <summary>Built on first use: each [Register] type answers its interfaces, one shared instance where Singleton.</summary>
        public static IContainer Container => container ?? (container = Build());

        static IContainer Build()
        {
            var builder = new ContainerBuilder();
            string stubs = typeof(RegisterAttribute).Assembly.GetName().Name;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs))
                .SelectMany(a => a.GetTypes());
            foreach (Type type in types)
            {
                RegisterAttribute register = type.GetCustomAttribute<RegisterAttribute>();
                if (register == null)
                    continue;
                var registration = builder.RegisterType(type).AsImplementedInterfaces();
                if (register.Singleton)
                    registration.SingleInstance();
            }
            return builder.Build();
        }
    }
}
