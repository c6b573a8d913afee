using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SYVOLIA.CmostPlus.Validation;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// Base of every stored object: a Guid identity, validation, and change notification.
    /// </summary>
    public abstract class CmostRootObject : ValidatableObject, INotifyPropertyChanged, IGuidObject
    {
        private Guid guid = Guid.NewGuid();

        public Guid Guid
        {
            get { return guid; }
            set
            {
                guid = value;
                notifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by ShowCustomMessage; the GUI shows the message box.
        /// </summary>
        public static event EventHandler<CustomMessageBoxEventArgs> CustomMessageRequested;

        public static void ShowCustomMessage(object owner, string message, string header, CmostMessageTypes messageType, MessageButtons buttons)
        {
            CustomMessageRequested?.Invoke(owner, new CustomMessageBoxEventArgs(header, buttons, messageType, message));
        }

        /// <summary>
        /// Deep copy through an XML round trip, so only what is serialized is copied; the copy gets
        /// a new Guid.
        /// </summary>
        public CmostRootObject CloneWithNewGuid()
        {
            var serializer = new XmlSerializer(GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                stream.Position = 0;
                var clone = (CmostRootObject)serializer.Deserialize(stream);
                clone.Guid = Guid.NewGuid();
                return clone;
            }
        }

        /// <summary>
        /// Called from a setter with MethodBase.GetCurrentMethod(); the property name is the
        /// setter name without "set_".
        /// </summary>
        protected void notifyPropertyChanged(MethodBase setter)
        {
            notifyPropertyChanged(setter.Name.StartsWith("set_") ? setter.Name.Substring(4) : setter.Name);
        }

        protected void notifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            notifyPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void notifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class CmostNamedRootObject : CmostRootObject, IGuidWithName
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                notifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// A collection with a name of its own; unique names are drawn through CmostObjectCollection.
    /// </summary>
    public abstract class CmostNamedObjectCollection : CmostObjectCollection, IGuidWithName
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                notifyPropertyChanged();
            }
        }
    }

    public class GuidWithName : IGuidWithName
    {
        public GuidWithName(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public Guid Guid { get; }
        public string Name { get; }
    }
}
