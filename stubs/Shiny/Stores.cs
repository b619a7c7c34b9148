// Stand-in for Shiny.Stores (the Shiny packages are not served): settings objects kept in a named
// store on disk.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shiny.Stores
{
    /// <summary>Names the store a settings class is kept in ("settings" when absent).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ObjectStoreBinderAttribute : Attribute
    {
        public ObjectStoreBinderAttribute(string storeAlias) => StoreAlias = storeAlias;

        public string StoreAlias { get; }
    }

    /// <summary>
    /// Each singleton registered by an implementation type that implements INotifyPropertyChanged
    /// is created through a factory that loads its public properties with a setter (private ones
    /// too) from {AppData}/{store}/{full type name}.json and writes the whole file again on every
    /// PropertyChanged.
    /// </summary>
    static class ObjectStoreBinder
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        internal static void Bind(IServiceCollection services, IPlatform platform)
        {
            for (var i = 0; i < services.Count; i++)
            {
                var d = services[i];
                var type = d.Lifetime == ServiceLifetime.Singleton && !d.IsKeyedService ? d.ImplementationType : null;
                if (type == null || !typeof(INotifyPropertyChanged).IsAssignableFrom(type))
                    continue;

                var store = type.GetCustomAttribute<ObjectStoreBinderAttribute>()?.StoreAlias ?? "settings";
                var file = Path.Combine(platform.AppData.FullName, store, type.FullName + ".json");
                services[i] = ServiceDescriptor.Singleton(d.ServiceType, sp => Bind((INotifyPropertyChanged)ActivatorUtilities.CreateInstance(sp, type), file));
            }
        }

        static object Bind(INotifyPropertyChanged obj, string file)
        {
            var props = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.SetMethod != null && p.GetIndexParameters().Length == 0).ToList();
            var serializer = JsonSerializer.Create(Settings);
            if (File.Exists(file))
            {
                var values = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), Settings);
                foreach (var p in props.Where(p => values.ContainsKey(p.Name)))
                    p.SetValue(obj, values[p.Name].ToObject(p.PropertyType, serializer));
            }

            var gate = new object();
            obj.PropertyChanged += (_, _) =>
            {
                lock (gate)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(props.ToDictionary(p => p.Name, p => p.GetValue(obj)), Settings));
                    File.Move(file + ".tmp", file, true);
                }
            };
            return obj;
        }
    }
}
