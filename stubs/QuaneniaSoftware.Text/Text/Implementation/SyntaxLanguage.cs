// Stand-in for the QuaneniaSoftware text framework's SyntaxLanguage: a language that holds its services (lexer, parser, providers).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Implementation
{
    public class SyntaxLanguage : ISyntaxLanguage, Utility.IServiceLocator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }

        /// <summary>The language of plain text: no lexer, parser or other services until some are registered.</summary>
        public static SyntaxLanguage PlainText { get; } = new SyntaxLanguage("PlainText");

        public T GetService<T>() where T : class
        {
            object service;
            return this.services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }

        public void RegisterService<T>(T service) where T : class
        {
            if (service == null)
                this.services.Remove(typeof(T));
            else
                this.services[typeof(T)] = service;
        }

        public void UnregisterService<T>() where T : class
        {
            this.services.Remove(typeof(T));
        }
    }
}
