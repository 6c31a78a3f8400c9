/*
 * Keeps named ViewControl bindings on a UserInterfaceObject's GameObject and copies same-named
 * properties from that UserInterfaceObject onto the bound controls. Link builds a PropertyLink
 * whose storer holds reflected getter and setter delegates and records it under
 * "binding.property". The dictionary is mirrored into arrays, so the update pass walks arrays
 * instead of enumerating the dictionary. Updates run once through ForcePropertyLinkUpdate, or
 * repeatedly after StartPropertyLinkUpdates until StopPropertyLinkUpdates. A binding must exist
 * before Link is called for it.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;

public class ViewControlToUserInterfaceBinder : MonoBehaviourBase {

#region Fields
    
    /// <summary>
    /// Names are compared ordinally, so "Panel" and "panel" are separate bindings.
    /// </summary>
    private Dictionary<string, ViewControl> bindings = new Dictionary<string, ViewControl>(StringComparer.Ordinal);

    /// <summary>
    /// Keyed by binding name and property name joined with a dot, e.g. Link("info", "Title") stores
    /// "info.Title".
    /// </summary>
    private Dictionary<string, PropertyLink> propertyLinks = new Dictionary<string, PropertyLink>();
    
    private string[] propertyLinkNames = new string[0];
    private PropertyLink[] propertyLinkArray = new PropertyLink[0];
    
#endregion

    private void UpdateLinkArray() {
        // Arrays are reallocated only when the count has changed; otherwise they are overwritten
        // in place in the dictionary's enumeration order, keeping names and links at matching
        // indexes.
        if (this.propertyLinkNames.Length != this.propertyLinks.Count) {
            this.propertyLinkNames = new string[this.propertyLinks.Count];
            this.propertyLinkArray = new PropertyLink[this.propertyLinks.Count];
        }
        
        int index = 0;
        foreach (KeyValuePair<string, PropertyLink> pair in this.propertyLinks) {
            this.propertyLinkNames[index] = pair.Key;
            this.propertyLinkArray[index] = pair.Value;
            ++index;
        }
    }

    public static ViewControlToUserInterfaceBinder CreateBinding(string name,
                                                                 ViewControl viewControl,
                                                                 UserInterfaceObject uiObject) {

        // Reuses a binder already on the UserInterfaceObject's GameObject, so repeated calls share
        // one binder per object.
        ViewControlToUserInterfaceBinder binder =
            uiObject.GetComponent<ViewControlToUserInterfaceBinder>();
        
        if (binder == null) {
            binder = uiObject.gameObject.AddComponent<ViewControlToUserInterfaceBinder>();
        }
        
        // An existing name keeps its first ViewControl; the new one is ignored rather than
        // replacing it.
        if (!binder.bindings.ContainsKey(name)) {
            binder.Bind(name, viewControl);
        }

        return binder;
    }

    public void Bind(string name, ViewControl viewControl) {
        if (!this.bindings.ContainsKey(name)) {
            this.bindings.Add(name, viewControl);
        }
    }

    public void Unbind(string name) {
        this.bindings.Remove(name);
        
        this.UpdateLinkArray();
    }
    
    public T GetBinding<T>(string name) where T : ViewControl {
        if (this.bindings.ContainsKey(name)) {
            // The cast throws InvalidCastException if the stored control is not a T.
            return (T)this.bindings[name];
        }
        
        throw new Exception("Binding " + name  + " does not exist!");
    }

    public ViewControl GetBinding(string name) {
        if (this.bindings.ContainsKey(name)) {
            return this.bindings[name];
        }
        
        throw new Exception("Binding " + name  + " does not exist!");
    }
    
    /// <summary>
    /// Links the property called 'propertyName' of this UIO component to the same named property of binding 'name'.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="propertyName"></param>
    public void Link(string name, string propertyName) {
        if (!this.bindings.ContainsKey(name)) {
            throw new Exception("Binding " + name + " does not exist to create link!");
        }

        string linkName = name + "." + propertyName;
        // A link already made under this key is kept, so calling Link twice for the same pair
        // creates no second storer.
        if (!this.propertyLinks.ContainsKey(linkName)) {
            UserInterfaceObject uiObject = this.GetComponent<UserInterfaceObject>();
            ViewControl viewControl = this.bindings[name];
            
            // Create property link
            PropertyLink link = new PropertyLink();
            // No property type is given here; this overload reads it from the
            // UserInterfaceObject's getter at runtime.
            link.Initialise<UserInterfaceObject, ViewControl>(propertyName, uiObject, viewControl);
            
            this.propertyLinks.Add(linkName, link);
        }
        
        this.UpdateLinkArray();
    }
    
#region Unity callbacks

    private void Start() {
        // Do nothing
    }

#endregion
    
    private void UpdatePropertyLinks() {
        for (int i = 0; i < this.propertyLinkNames.Length; ++i) {
            PropertyLink link = this.propertyLinkArray[i];
            link.LinkStore.Update();
        }
    }

    /// <summary>
    /// Force any property links to update regardless if they have started updating
    /// or not.
    /// <para>
    /// This method is handy if you want to make sure the ui object is up-to-date
    /// with the state of it's bindings immediately.
    /// </para>
    /// </summary>
    public void ForcePropertyLinkUpdate() {
        this.UpdatePropertyLinks();
    }

    public void StartPropertyLinkUpdates() {
        if (!this.IsInvoking("UpdatePropertyLinks")) {
            // Scheduled by method name, so UpdatePropertyLinks must keep its name; the IsInvoking
            // check stops a second schedule from doubling the rate. It runs first after 0.001
            // seconds, then every 0.05, about 20 times a second.
            this.InvokeRepeating("UpdatePropertyLinks", 0.001f, 0.05f);
        }
    }

    public void StopPropertyLinkUpdates() {
        if (this.IsInvoking("UpdatePropertyLinks")) {
            this.CancelInvoke("UpdatePropertyLinks");
        }
    }
    
#region PropertyLink<T,X,Z>

    public class PropertyLink {
        
        public interface ILinkStorer {
            void Update();
        }
        
        /// <summary>
        /// Generic over the property type T and the declared source and target types; the delegates
        /// are bound to the given instances, so each storer serves one pair of objects.
        /// </summary>
        public class LinkStorer<T,X,Z> : ILinkStorer {
            
            private Func<T> getSourceValue;
            
            private Func<T> getTargetValue;
            private Action<T> setTargetValue;
            
            public LinkStorer(string name, X source, Z target) {
                
                // Properties are looked up on the runtime types, so one declared only on a
                // subclass of X or Z is still found; a missing or non-public property, or one
                // without a public setter on the target, makes the constructor throw.
                Type sourceType = source.GetType();
                Type targetType = target.GetType();
                
                BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                
                MethodInfo sourceGetMethod = sourceType.GetProperty(name, flags).GetGetMethod();

                MethodInfo targetGetMethod = targetType.GetProperty(name, flags).GetGetMethod();
                MethodInfo targetSetMethod = targetType.GetProperty(name, flags).GetSetMethod();

                // The accessors become typed delegates bound to the instances, so Update calls
                // them each tick without further reflection.
                this.getSourceValue = (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), source, sourceGetMethod);

                this.getTargetValue = (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), target, targetGetMethod);
                this.setTargetValue = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, targetSetMethod);
            }

            private T Source { get { return this.getSourceValue(); } }
            
            private T Target { get { return this.getTargetValue(); } 
                               set { this.setTargetValue(value); } }
        
            // Only update if the values are different...
            public void Update() {
                // Target is only written when its value differs, which avoids repeated setter side
                // effects. A null Target is compared like any other value.
                if (!EqualityComparer<T>.Default.Equals(Target, Source)) {
                    Target = Source;
                }
            }
            
        }

        private ILinkStorer linkStore;

        public ILinkStorer LinkStore {
            get { return this.linkStore; }
        }

        public PropertyLink() { }

        public void Initialise<T,X,Z>(string propertyName, X source, Z target) {
            this.linkStore = new LinkStorer<T,X,Z>(propertyName, source, target);
        }
        
        /// <summary>
        /// For example, linking a float property named Alpha yields a LinkStorer&lt;float,
        /// UserInterfaceObject, ViewControl&gt;, built through reflection because T is only known
        /// at runtime.
        /// </summary>
        public void Initialise<X,Z>(string propertyName, X source, Z target) {

            Type propertyType = source.GetType().GetProperty(propertyName).GetGetMethod().ReturnType;
            Type storerType = typeof(LinkStorer<, , >).MakeGenericType(new[] { propertyType, typeof(X), typeof(Z) });
            this.linkStore = (ILinkStorer) Activator.CreateInstance(storerType, new object[] { propertyName, source, target });

        }
        
        /// <summary>
        /// Unlike the generic overloads, this one takes the storer's source and target type
        /// arguments from the objects' runtime types.
        /// </summary>
        public void Initialise(string propertyName, object source, object target) {

            Type propertyType = source.GetType().GetProperty(propertyName).GetGetMethod().ReturnType;
            Type sourceType = source.GetType();
            Type targetType = target.GetType();
            Type storerType = typeof(LinkStorer<, , >).MakeGenericType(new[] { propertyType, sourceType, targetType });
            this.linkStore = (ILinkStorer) Activator.CreateInstance(storerType, new object[] { propertyName, source, target });

        }

    }
    
#endregion

}
