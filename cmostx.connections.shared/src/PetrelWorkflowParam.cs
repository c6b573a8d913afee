/*
 * Wraps the Guid of one Petrel workflow parameter so it can be shown and stored as a root object.
 * Instances come only from CreateNew, which sets the Guid through the property so the change
 * notice fires. IsSame treats two instances as equal when their Guids match, and a null argument
 * counts as not equal.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{
	public class PetrelWorkflowParam : CmostRootObject
	{
		private Guid parameterGuid = Guid.Empty;

		private PetrelWorkflowParam()
		{

		}

		public static PetrelWorkflowParam CreateNew(Guid theParamGuid)
		{
			PetrelWorkflowParam theNew = new PetrelWorkflowParam();
			theNew.ParameterGuid = theParamGuid;
			return theNew;
		}

		[GuidRequired]
		[ReadOnly(true)]
		[DisplayName("Parameter")]
		[NeedDataGridViewColumn(100, StandardValuesType.CmostPetrelParameterList)]
		public Guid ParameterGuid
		{
			get
			{
				return parameterGuid;
			}
			set
			{
				// A notice is raised only on an actual change. A new instance moving from
				// Guid.Empty to Guid.Empty raises none.
				if (value != parameterGuid)
				{
					parameterGuid = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		public bool IsSame(PetrelWorkflowParam theOther)
		{
			if (theOther != null)
			{
				return (ParameterGuid == theOther.ParameterGuid);
			}
			else
			{
				return false;
			}
		}

		public override string ToString()
		{
			return "Petrel workflow parameter";
		}
	}
}
