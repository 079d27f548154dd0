using BrileRix.Framework.Util;
using BrileRix.Wsm.Deploy;

namespace BrileRix.Wsm.Model
{
    /// <summary>
    /// All entities that govern applications have Validate methods.
    /// </summary>
    public interface AppValidatable
    {
        /// <summary>
        /// Unlike Validatable, this also takes the owning ApplicationDef, so checks can depend on
        /// the application as well as the model.
        /// </summary>
        void Validate(ExceptionManager model, ApplicationDef appDef, IJCollection errors);
    }//end interface AppValidatable

    public interface CustomMessageCallback
    {
        string EvaluateProperty(string name, object obj);
    }//end interface CustomMessageCallback 

    /// <summary>
    /// All model entities have Validate methods.
    /// </summary>
    public interface Validatable
    {
        void Validate(ExceptionManager model, IJCollection errors);
    }//end interface Validatable

    #region com.brilerix.wsm.IMsgProperty

    /// <summary>
    /// Each message property is validated against its application through AppValidatable.
    /// </summary>
    public interface IMsgProperty : AppValidatable
    {
        string GetMessageName();
        string GetQualifiedName();
        string GetFullName();
        bool HasCharacteristic(int flag);
        string GetmType();
        string GetServiceName();
        string GetPhase();
        string GetOperationName();
        int GetPhaseCode();
        void SetName(string name);
    }//end interface IMsgProperty 

    #endregion com.brilerix.wsm.IMsgProperty

    /// <summary>
    /// ModelFactory
    /// </summary>
    public interface ModelFactory
    {
        ApplicationDef NewAppInstance();
        WSOpContextDef NewContextInstance(ApplicationDef appDef, WebServiceOperationDef wsoDef);
    }//end interface ModelFactory

}//end namespace BrileRix.Wsm.Model
