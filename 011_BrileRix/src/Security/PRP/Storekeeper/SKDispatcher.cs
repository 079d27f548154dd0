/*
 * Routes each message of a PRP request to the matching storekeeper operation, and runs all of one
 * request's messages inside a single work unit. Initialize must run first to build the processor.
 * Until then, and again after Close, Process only marks the request as failed. The work unit is
 * opened with the request's write access. It is committed only if the request reports completion
 * after the last message, and rolled back otherwise. An exception inside the loop leads to
 * rollback, release and an error on the request.
 */
using System;

using BrileRix.Logging;
using BrileRix.DataStore;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Util;

using BrileRix.Security.PRP.Util;
using BrileRix.Security.PRP.Transport;


namespace BrileRix.Security.PRP.Storekeeper {
	using Common = BrileRix.Security.PRP.Util.Common;

    public class SKDispatcher {

        private const string PACKAGE_NAME = "com.brilerix.security.prp.storekeeper";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".SKDispatcher";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
       
        /// <summary>
        /// Created by Initialize and cleared by Close. Process checks it for null to tell whether
        /// the dispatcher is ready.
        /// </summary>
        private SKProcessor Processor;

        public SKDispatcher()  {
        }

        /// <summary>
        /// Builds the processor only when none exists, so a second call does nothing. If the
        /// processor's own initialization throws a PRPException, the field goes back to null before
        /// the rethrow. Process then keeps reporting not initialized, and a later call can try
        /// again.
        /// </summary>
        public virtual void Initialize(SKConfig config)  {
            if (Processor == null) {
                try {
                    Processor = new SKProcessor();
                    Processor.Initialize(config);
                } catch (PRPException) {
                    Processor = null;
                    throw;
                }
            }
        }

        public virtual void Process(PRPRequest request) {
        
            // Without a processor no work unit is opened, and a null request is simply ignored.
            if (Processor == null) {
                if (request != null)
                    request.SetError("The policy storekeeper dispatcher received a request but it has not been not initialized");

            } else {
                WorkUnit wu = null;                
                IJIterator it = request.GetMessages();
                // A request with no messages opens no work unit and leaves the request untouched.
                if (it.HasNext()) {
                    
                    // Started outside the try block, so a failure to open the work unit goes to
                    // the caller rather than to the rollback path below.
                    wu = Processor.StartWorkUnit(request.HasWriteAccess());            
                    try {
                        if (Logger.IsLoggable(Level.FINER)) {
                            Logger.Log(Level.FINER, "Starting unit of work: " + Support.ToString(wu));
                        }
                        while (it.HasNext()) {
                            PRPMessage m = (PRPMessage)it.Next();
                            // A null message ends the loop early. The messages already handled are
                            // still committed or rolled back below, according to HasCompleted.
                            if (m == null) {
                                request.SetError("Get a null message - cannot process");
                                break;
                            }                        
                            String operation = m.GetOperation();
                            if (Logger.IsLoggable(Level.FINER)) {
                                Logger.Log(Level.FINER, "Dispatching: " + Support.ToString(operation));
                            }
                            PRPElement elt = m.GetElement();
                            PRPResponse response = m.GetResponse();
                            // Only getone and getmatch are compared ignoring case. GETONE
                            // dispatches, while ADD falls through to the unknown-operation error.
                            if (string.Compare(operation, "getone", true) == 0) {
                                Processor.GetOne(wu, elt, response);
                            }
                            else if (string.Compare(operation, "getmatch", true) == 0) {
                                Processor.GetMatch(wu, elt, response);
                            }
                            else if (operation.Equals("add")) {
                                Processor.Add(wu, elt, response);
                            }
                            else if (operation.Equals("update")) {
                                Processor.Update(wu, elt, response);
                            }
                            else if (operation.Equals("remove")) {
                                Processor.Remove(wu, elt, response);
                            }                         
                            else if (operation.Equals("newgroup")) {
                                Processor.CheckGroup(wu, elt, response);
                            }
                            else if (operation.Equals("listgroups")) {
                                Processor.ListGroups(wu, elt, response);
                            }
                            else if (operation.Equals("creategroup")) {
                                Processor.CreateGroup(wu, elt, response);
                            }
                            else if (operation.Equals("removegroup")) {
                                Processor.RemoveGroup(wu, elt, response);
                            }
                            else if (operation.Equals("renamegroup")) {
                                Processor.RenameGroup(wu, elt, response);
                            }
                            else if (operation.Equals("mergegroup")) {
                                Processor.MergeGroup(wu, elt, response);
                            }
                            else if (operation.Equals("copygroup")) {
                                Processor.CopyGroup(wu, elt, response);
                            }
                            else if (operation.Equals("getactivegroup")) {
                                Processor.GetActiveGroup(wu, elt, response);
                            }
                            else if (operation.Equals("setactivegroup")) {
                                Processor.SetActiveGroup(wu, elt, response);
                            }
                            else {
                                // An unknown name records an error but does not stop the loop, so
                                // later messages are still dispatched.
                                request.SetError("Unkown storekeeper operation");
                            }

				// After each message, any conversion the element carries is cleared along with its
				// type and version.
				if (elt.GetConvert() != null) {
					elt.SetConvert(null);
					elt.SetConvertType(null);
					elt.SetConvertVersion(null);
				}
                        } // while


                        // The commit decision is made once for the whole unit, after every message
                        // has been handled.
                        if (request.HasCompleted()) {
                            if (Logger.IsLoggable(Level.FINER)) {
                                Logger.Log(Level.FINER, "Commit unit of work: " + Support.ToString(wu));
                            }
                            wu.Commit(request);
                        } else {
                            if (Logger.IsLoggable(Level.FINER)) {
                                Logger.Log(Level.FINER, "Rollback unit of work: " + Support.ToString(wu));
                            }
                            wu.Rollback(request);
                        }

                        wu.Release();
                    }

                    catch (Exception e) {
                        if (Logger.IsLoggable(Level.FINER)) {
                            Logger.Log(Level.FINER, "Dispatcher got unexpected exception: " + Support.ToString(Common.ExceptionToString(e)));
                        }
                        // Rollback and release each sit in their own try block, so a failure in
                        // one still lets the other run. The original exception is reported on the
                        // request afterwards.
                        try {
                            wu.Rollback(request);
                        }  catch (Exception t) {
                            Logger.Log(Level.FINER, "Dispatcher rollback cleanup path: " + Support.ToString(Common.ExceptionToString(t)));
                        }  
                        try {                    
                            wu.Release();
                        } catch (Exception t) {
                            Logger.Log(Level.FINER, "Dispatcher release cleanup path: " + Support.ToString(Common.ExceptionToString(t)));
                        }                   
                        request.SetError("Got an unexpected exception: " + Support.ToString(Common.ExceptionToString(e)));
                    }
                }
            }
        }
        
        /// <summary>
        /// Closes the processor if there is one and always clears the field, so Initialize can
        /// build a new one.
        /// </summary>
        public virtual void Close()  {          
            if (Processor != null) {
                Processor.Close();
            }
            Processor = null;
        }    
    }
}
