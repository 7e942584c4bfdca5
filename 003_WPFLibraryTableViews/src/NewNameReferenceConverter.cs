using System;
using System.ComponentModel;
using System.Globalization;
using System.Xaml;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Turns an element name written in XAML, such as HeaderContainer="HeaderBorder", into the
    /// element of that name. A name declared later in the same XAML is resolved when the parser
    /// reaches it.
    /// </summary>
    public class NewNameReferenceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string name = value as string;
            if (name == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            IXamlNameResolver nameResolver = context.GetService(typeof(IXamlNameResolver)) as IXamlNameResolver;
            if (nameResolver == null)
            {
                throw new InvalidOperationException("NewNameReferenceConverter needs an IXamlNameResolver; it works only while XAML is loaded.");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException("NewNameReferenceConverter needs an element name.");
            }

            object element = nameResolver.Resolve(name);
            if (element == null)
            {
                // Not declared yet: the token makes the XAML parser set the property again once the
                // name is known.
                element = nameResolver.GetFixupToken(new string[] { name }, true);
            }

            return element;
        }
    }
}
