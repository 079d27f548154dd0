/*
 * Shows a waiting page while the model loader builds the container: entering throws any loader
 * error as a full-page error, stays here while creation is scheduled or running, then forwards to
 * the main page.
 */
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;

namespace BrileRix.Products.Deved.Ui.Framing
{

	public class WaitContainerCreationPageHandler : AwpxPageHandler
	{
		public override AwpxForward OnEnter()
		{
			System.Exception e = ModelLoader.GetLastError();
			
			if(e != null)
			{
				throw new TotalDisplayDevedException(this, GetTextOrKey("error.label.discoveryError"), "Cannot perform the initial container discovery", e);
			}

			if(ModelLoader.IsCreationInProgress() || ModelLoader.IsCreationScheduled())
			{
				// Returning null keeps the waiting page on screen.
				return(null);
			}
			else
			{
				return(CreateForwardToPageHandler(typeof(MainPageHandler), true, true));
			}
		}

		public virtual System.String GetStatus()
		{
			KomContainer cont = KomContainerFactory.GetContainer();

			if(cont != null)
			{
				return(cont.Dump());
			}
			else
			{
				// Status stays empty until a container exists.
				return("");
			}
		}
	}
}
