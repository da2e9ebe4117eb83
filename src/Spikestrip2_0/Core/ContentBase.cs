/*
 * Base types for mod content, where the generic form keeps one static instance per concrete
 * subclass and throws if a second one is constructed.
 */
using System;
using RoR2;
using RoR2.ExpansionManagement;

namespace Spikestrip2_0.Core
{
	public abstract class ContentBase<T> : ContentBase where T : ContentBase<T>
	{
		public static T instance { get; private set; }
		public ContentBase()
		{
			// The instance is set in the base constructor, so it is assigned before the subclass
			// constructor body runs.
			if (instance != null) throw new InvalidOperationException("Singleton class \"" + typeof(T).Name + "\" was instantiated twice");
			instance = this as T;
		}
	}
	
	public abstract class ContentBase
	{
		
		public abstract string ConfigName{ get; }
		public abstract string ConfigSection{ get; }
		
		public virtual Type DependsOn => null;
		
		public virtual ExpansionDef RequiredExpansionHolder => SpikestripContent.ExpansionDef;
		 
		public abstract void Init();
	}
}
