// Stand-in for the host server: the HostCoreServer's translation framework, without resource files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace torneTec.HostCoreServer.Translation
{
    public enum TranslatableProperty
    {
        Name,
        Label,
        Description,
        Icon,
        Value,
        ConfigOption
    }

    public interface ITranslationContext
    {
        object Translate(object entity, TranslatableProperty property);
        bool Translate(object entity, TranslatableProperty property, out object translation);
        bool Translate(object entity, TranslatableProperty property, string domain, out object translation);
    }

    public static class TranslatorFactory
    {
        public static ITranslationContext CreateTranslationContext(string cultureName)
        {
            return new Translator.TranslationContext(cultureName);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TranslatorPluginAttribute : Attribute
    {
        public TranslatorPluginAttribute(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }

        public bool DefaultPlugin { get; set; }
    }

    /// <summary>
    /// Translates the entities of the type its <see cref="TranslatorPluginAttribute"/> names.
    /// </summary>
    public abstract class TranslatorPlugin
    {
        public abstract bool IsPropertySupported(TranslatableProperty property);

        /// <summary>
        /// Looks the entity's keys up in its resources; the stand-in host has no resource files, so every
        /// translation is the plug-in's default.
        /// </summary>
        public virtual bool Translate(object entity, TranslatableProperty property, string domain, ITranslationContext tc, out object translation)
        {
            Dictionary<object, string> keys = GetEntityKeys(entity, property);
            translation = GetDefaultReturnValue(entity, property, keys.Values.FirstOrDefault(), domain, tc);
            return true;
        }

        protected virtual IList<string> ResolveResourceFilenames(object entity, string domain)
        {
            return new List<string> { domain };
        }

        protected abstract Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property);

        protected virtual object GetDefaultReturnValue(object entity, TranslatableProperty property, object value, string domain, ITranslationContext tc)
        {
            return value;
        }
    }
}

namespace torneTec.HostCoreServer.Translator
{
    using torneTec.HostCoreServer.Translation;

    /// <summary>
    /// Translates through the plug-in of the entity's type, else from the entity itself.
    /// </summary>
    public class TranslationContext : ITranslationContext
    {
        private static readonly ConcurrentDictionary<Type, TranslatorPlugin> plugins = new ConcurrentDictionary<Type, TranslatorPlugin>();
        private readonly CultureInfo culture;

        public TranslationContext(string cultureName)
        {
            culture = CultureInfo.GetCultureInfo(cultureName);
        }

        public object Translate(object entity, TranslatableProperty property)
        {
            object translation;
            Translate(entity, property, null, out translation);
            return translation;
        }

        public bool Translate(object entity, TranslatableProperty property, out object translation)
        {
            return Translate(entity, property, null, out translation);
        }

        public bool Translate(object entity, TranslatableProperty property, string domain, out object translation)
        {
            TranslatorPlugin plugin = plugins.GetOrAdd(entity.GetType(), FindPlugin);
            if (plugin == null)
            {
                translation = TranslateEntity(entity, property);
                return true;
            }
            // the label is the text shown for an entity: its name, where the plug-in has no label of its own
            if (property == TranslatableProperty.Label && !plugin.IsPropertySupported(property))
                property = TranslatableProperty.Name;
            translation = null;
            return plugin.IsPropertySupported(property) && plugin.Translate(entity, property, domain, this, out translation);
        }

        private object TranslateEntity(object entity, TranslatableProperty property)
        {
            switch (property)
            {
                case TranslatableProperty.Description:
                    return string.Empty;
                case TranslatableProperty.Icon:
                    return null;
                case TranslatableProperty.Value:
                case TranslatableProperty.ConfigOption:
                    return Convert.ToString(((IWorkingValue)entity).Value, culture);
                default:
                    // the host's elements give their own name
                    return entity.ToString();
            }
        }

        private static TranslatorPlugin FindPlugin(Type entityType)
        {
            string hostAssembly = typeof(TranslatorPlugin).Assembly.GetName().Name;
            Type pluginType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == hostAssembly))
                .SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => type.IsSubclassOf(typeof(TranslatorPlugin)) &&
                    type.GetCustomAttributes<TranslatorPluginAttribute>().Any(attribute => attribute.EntityType == entityType));
            return pluginType == null ? null : (TranslatorPlugin)Activator.CreateInstance(pluginType);
        }
    }
}
