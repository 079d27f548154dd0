/*
 * Carries out storekeeper operations against a data controller whose class is named in the
 * configuration and loaded by reflection. Each operation looks at which of the element's unique
 * id, group name and key are set, and picks one controller call. It passes on the caller's work
 * unit, element and response. It ends by calling response.Completed with the outcome. A failure
 * adds a processor error to the response, except in the group methods that pass the controller's
 * result straight to Completed. Initialize must succeed before StartWorkUnit or any operation is
 * used.
 */
using System;


using BrileRix.Logging;
using BrileRix.DataStore;

using BrileRix.Security.PRP.Util;
using BrileRix.Security.PRP.Transport;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Util;


namespace BrileRix.Security.PRP.Storekeeper {
	using Common = BrileRix.Security.PRP.Util.Common;

    public class SKProcessor {

        private const string PACKAGE_NAME = "com.brilerix.security.prp.storekeeper";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".SKProcessor";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
       
        /// <summary>
        /// Set by Initialize and cleared by Close. Every operation forwards to it, so each one
        /// needs a successful Initialize first.
        /// </summary>
        private DataController Controller;

        public SKProcessor()  {
        }

        /// <summary>
        /// Refuses to run twice: a controller that is already set raises ALREADY_INITIALIZED. Every
        /// failure path leaves Controller null, so a later call may retry.
        /// </summary>
        public virtual void Initialize(SKConfig config)  {
            Logger.Log(Level.FINE, "Initializing StoreKeeper");
            if (Controller != null) {
		throw new PRPException(PRPException.ALREADY_INITIALIZED);
            }
            String controllerClass = config.GetController();
            // On .NET one fixed Java-style controller name is rewritten to its .NET namespace
            // form. Every other name is used as written.
            if (ObjectUtil.IsDotNet()){
                if (controllerClass.Equals("com.brilerix.security.prp.storekeeper.DBController"))
                    controllerClass="BrileRix.Security.PRP.Storekeeper.DBController";
            }
            try {
                // A failure to load, construct or cast the class is replaced by a PRPException
                // carrying only a message. The underlying exception is not attached.
                Controller = (DataController) JClassLoader.NewInstance(ReflectionSupport.ClassForName(controllerClass));                
            }
            catch (Exception) {
                throw new PRPException("Failed to instanciate the controller");
            }
            try {
                // A PRPException from the controller is rethrown as it is. Any other exception is
                // wrapped in an INITDB_FAILED PRPException. Both paths first clear Controller.
                Controller.Initialize(config);
                      
            }
	    catch (PRPException pex) {
                if (Logger.IsLoggable(Level.FINE)) {
                    ThrowableSupport.printStackTraceToConsole(pex);
                }
                Logger.Log(Level.FINE, "StoreKeeper failed to initialized: " + Support.ToString(pex.GetStringReason()));
                Controller = null;
                throw;
            }
            catch (Exception e) {
                if (Logger.IsLoggable(Level.FINE)) {
                    ThrowableSupport.printStackTraceToConsole(e);
                }
                Logger.Log(Level.FINE, "StoreKeeper failed to initialized: " + Support.ToString(e.Message));
                Controller = null;
                ThrowableSupport.printStackTraceToConsole(e);
                throw new PRPException(PRPException.INITDB_FAILED, e);                
            }
            Logger.Log(Level.FINE, "StoreKeeper is initialized");
        }
       
        /// <summary>
        /// Passes the caller's write flag to the controller. The returned work unit is what the
        /// dispatcher hands to each operation and later commits or rolls back.
        /// </summary>
        internal virtual WorkUnit StartWorkUnit(bool writeAccess) {
                        return Controller.StartWorkUnit(writeAccess);
        }
                 

        /// <summary>
        /// A defined unique id takes precedence over group and key. A missing entry is not an
        /// error: the response completes as successful without a fetch. A failed fetch of an
        /// existing entry completes it as failed, with an error. With no id and either group or key
        /// undefined, the request is rejected.
        /// </summary>
        internal virtual void GetOne(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (Common.IsStringDefined(elt.GetUniqueId())) {
                if (!Controller.HasEntryById(wu, elt, response)) {
                    response.Completed(true);
                    return;
                }
                if (!Controller.GetById(wu, elt, response)){
                    response.Completed(false);
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to get by ID");
                    return;
                }
            } else if (Common.IsStringDefined(elt.GetGroupName()) && Common.IsStringDefined(elt.GetKey())) {
                if (!Controller.HasEntry(wu, elt, response)) {
                    response.Completed(true);
                    return;
                }
                if (!Controller.GetByEntry(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to get by target and group");
                    response.Completed(false);
                    return;
                }
            } else {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "not enough msg information to process get");
                response.Completed(false);
                return;
            }
            response.Completed(true);
        }

        /// <summary>
        /// A defined id is rejected. With a group and a key the controller's GetByMatch is used.
        /// With only a group, GetByGroup is used. With no group, GetAll is used, so a key given
        /// without a group is ignored. For example, group g with an empty key goes to GetByGroup.
        /// </summary>
        internal virtual void GetMatch(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (Common.IsStringDefined(elt.GetUniqueId())) {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "found unexpected ID for getMatch");
                response.Completed(false);
                return;
            } else if (Common.IsStringDefined(elt.GetGroupName())) {
                if (Common.IsStringDefined(elt.GetKey())) {
                    if (!Controller.GetByMatch(wu, elt, response)){
                        response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to get elements using the match " + Support.ToString(elt.GetKey()) + " " + Support.ToString(elt.GetGroupName()));
                        response.Completed(false);
                        return;
                    }
                } else {
                    if (!Controller.GetByGroup(wu, elt, response)){
                        response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to get elements of the group " + Support.ToString(elt.GetGroupName()));
                        response.Completed(false);
                        return;
                    }
                }
            } else {
                if (!Controller.GetAll(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to get all elements");
                    response.Completed(false);
                    return;
                }
            }
            response.Completed(true);
        }

        /// <summary>
        /// A new entry must carry no id and must name both a key and a group. An existing key and
        /// group pair is refused before Controller.Add is tried, so such a pair never reaches Add.
        /// When key or group is missing, both values go into the error info.
        /// </summary>
        internal virtual void Add(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (Common.IsStringDefined(elt.GetUniqueId())) {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "message ID alread defined");
                response.Completed(false);

            } else if (Common.IsStringDefined(elt.GetKey()) && Common.IsStringDefined(elt.GetGroupName())) {
                if (Controller.HasEntry(wu, elt, response)) {
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "target entry already exists for the specified group");
                    response.Completed(false);
                } else if (!Controller.Add(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "controller failed to add the element");
                    response.Completed(false);
                } else
                    response.Completed(true);
            } else {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "target and group not defined properly");
                response.SetErrorInfo(PRPErrors.ERRTYPE_PROCESSOR, "target value is: " + Support.ToString(elt.GetKey()) + " group value is: " + Support.ToString(elt.GetGroupName()));
                response.Completed(false);           
            } 
        }

	/// <summary>
	/// An id selects UpdateById. Without one, a group name that Common.IsComposedGroup accepts goes
	/// to RenameGroup. Anything else is rejected. The key plays no part in choosing the branch.
	/// </summary>
	internal virtual void Update(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (Common.IsStringDefined(elt.GetUniqueId())) {
                if (!Controller.UpdateById(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to update by ID");
                    response.Completed(false);
                    return;
                }
            } else if (Common.IsComposedGroup(elt.GetGroupName())) {
                if (!Controller.RenameGroup(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to rename group");
                    response.Completed(false);
                    return;
                }
            } else {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "not enough msg information to process update");
                response.Completed(false);
                return;
            }
            response.Completed(true);
        }

        /// <summary>
        /// Checks the id first, then group and key, then a group alone, which goes to RemoveGroup.
        /// Unlike GetOne, a group and key with no stored entry is an error here.
        /// </summary>
        internal virtual void Remove(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (Common.IsStringDefined(elt.GetUniqueId())) {
                if (!Controller.RemoveById(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to remove by ID");
                    response.Completed(false);
                    return;
                }
            } else if (Common.IsStringDefined(elt.GetGroupName()) && Common.IsStringDefined(elt.GetKey())) {

                if (!Controller.HasEntry(wu, elt, response)) {
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "target entry not found for the specified group - nothing to remove");
                    response.Completed(false);
                    return;
                }
                if (!Controller.RemoveByEntry(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to remove by target and group");
                    response.Completed(false);
                    return;
                }
            } else if (Common.IsStringDefined(elt.GetGroupName())) {
                if (!Controller.RemoveGroup(wu, elt, response)){
                    response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to remove the group");
                    response.Completed(false);
                    return;
                }
            } else {
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "not enough msg information to process remove");
                response.Completed(false);
                return;
            }
            response.Completed(true);
        }

        /// <summary>
        /// The controller's result becomes the completion flag directly, and no processor error is
        /// added on failure. CheckGroup, RemoveGroup, RenameGroup and GetActiveGroup below follow
        /// the same pattern.
        /// </summary>
        internal virtual void ListGroups(WorkUnit wu, PRPElement elt, PRPResponse response) {
            response.Completed(Controller.ListGroups(wu, elt, response));
        }

        /// <summary>
        /// Unlike the pass-through methods, a failed create adds an error naming the group.
        /// </summary>
        internal virtual void CreateGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (!Controller.CreateGroup(wu, elt, response)){
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to create the group " + Support.ToString(elt.GetGroupName()));
                response.Completed(false);
            } else
                response.Completed(true);
        }
        
         internal virtual void CheckGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            response.Completed(Controller.CheckGroup(wu, elt, response));
        }

        internal virtual void RemoveGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            response.Completed(Controller.RemoveGroup(wu, elt, response));
        }

        internal virtual void RenameGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            response.Completed(Controller.RenameGroup(wu, elt, response));
        }

        internal virtual void MergeGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
        }

        internal virtual void CopyGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
        }

        internal virtual void GetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            response.Completed(Controller.GetActiveGroup(wu, elt, response));
        }

        /// <summary>
        /// Like CreateGroup, a failure adds an error naming the requested group.
        /// </summary>
        internal virtual void SetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse response) {
            if (!Controller.SetActiveGroup(wu, elt, response)){
                response.SetError(PRPErrors.ERRTYPE_PROCESSOR, "failed to set the active group to be " + Support.ToString(elt.GetGroupName()));
                response.Completed(false);
            } else
                response.Completed(true);
        }

        /// <summary>
        /// Closes and drops the controller once. Later calls do nothing until Initialize runs
        /// again.
        /// </summary>
        public virtual void Close() {
            if (Controller != null) {
                Controller.Close();
                Controller = null;
            }
        }
    
    }
}
