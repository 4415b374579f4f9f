using System;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace System.Windows.Forms
{
	///<summary>
	/// Provides support for a <see cref='StatusReportItem'/> editor in the Properties window.
	///</summary>
	internal class StatusReportItemConverter : ExpandableObjectConverter
	{
		///<summary>
		/// Determines if the given object (value) can be converted to the specified type (destType) using the specified context.
		///</summary>
		///<param name="context">Describes the context information of a type.</param>
		///<param name="destType">Type to convert to.</param>
		///<returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) 
		{
			// Claiming InstanceDescriptor support lets the designer serialize an item as a
			// constructor call in generated code.
			if (destType == typeof(InstanceDescriptor)) 
			{
				return true;
			}
			
			return base.CanConvertTo(context, destType);
		}

		///<summary>
		/// Converts the given value object to the specified type (destType) using the specified context and arguments.
		///</summary>
		///<param name="context">Describes the context information of a type.</param>
		///<param name="info">The culture information (not used).</param>
		///<param name="value">Value object to convert from.</param>
		///<param name="destType">Type to convert to.</param>
		///<returns>The converted object.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo info, object value, Type destType) 
		{
			if (destType == typeof(InstanceDescriptor)) 
			{
				// Only the parameterless constructor is described, so generated code recreates a
				// default item and property values must be serialized separately.
				ConstructorInfo ci = typeof(StatusReportItem).GetConstructor(Type.EmptyTypes);
				// The final false marks the description as incomplete, so the serializer also
				// writes out the item's properties.
				return new InstanceDescriptor(ci, null, false);
			}
			return base.ConvertTo(context, info, value, destType);
		}
	}
}
