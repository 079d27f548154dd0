/*
 * Binds an XML element and an error list together with the loader's target namespace, so names
 * created later resolve against that element.
 */
using BrileRix.Xmlaccess.Xml;
using System.Xml;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Modman
{
	public class SavedLocation : BoundErrorList
	{
    
        
         	private ModelLoader M_loader;
        
         	private string M_targetNamespace;
        
		public  SavedLocation( ModelLoader loader,  XmlElement el,  ErrorList errs)
		{
			SetContext(el);
			SetTarget(errs);
			M_loader = loader;
			// Captured once here, so later changes to the loader's namespace do not affect this
			// object.
			M_targetNamespace = loader.GetTargetNamespace();
		}
        
        
		public virtual QName CreateName( string nameString)
		{
			// This object is passed as the error list, so problems land in the bound list.
			return BrileRix.Xmlaccess.Xml.QName.Create(nameString, (XmlElement) GetContext(), M_targetNamespace, this);
		}
        
        
	}
}
