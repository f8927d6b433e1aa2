// Stand-in for the service registry of QuaneniaSoftware.Text.ISyntaxLanguage and SyntaxLanguage (the suite's text framework).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public partial interface ISyntaxLanguage
    {
        T GetService<T>() where T : class;

        void RegisterService<T>(T service) where T : class;
    }
}

namespace QuaneniaSoftware.Text.Implementation
{
    public partial class SyntaxLanguage
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public T GetService<T>() where T : class
        {
            lock (services)
                return services.TryGetValue(typeof(T), out object service) ? service as T : null;
        }

        public void RegisterService<T>(T service) where T : class
        {
            lock (services)
                services[typeof(T)] = service;
        }
    }
}
