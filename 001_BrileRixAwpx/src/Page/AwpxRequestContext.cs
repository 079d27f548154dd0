/*
 * Declares three contracts for one request. The context holds attribute stores at several scopes,
 * errors, text lookup, action state and parameters. It hands out a driver context through
 * GetDriverContext and a per-parameter view through GetParameter. The context also links to the
 * response, the application and page handlers.
 */
using System;

using BrileRix.Awpx.Format;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;

namespace BrileRix.Awpx.Page
{
    public interface AwpxRequestContext
    {
        /// <summary>
        /// GetAttributeNames returns an IJSet, while the request and session name getters return
        /// IJIterator, so these scopes are enumerated through different types.
        /// </summary>
        IJSet GetAttributeNames();
        Object GetAttribute(String name);
        void SetAttribute(String name, Object value);
        void RemoveAttribute(String name);
        String GetCookie(String name);
        String GetHeader(String key);
        String GetRemoteAddr();
        JLocale GetLocale();
        JTimeZone GetTimeZone();
        IJIterator GetRequestAttributeNames();
        Object GetRequestAttribute(String name);
        void SetRequestAttribute(String name, Object value);
        void RemoveRequestAttribute(String name);
        IJIterator GetSessionAttributeNames();
        Object GetSessionAttribute(String name);
        void SetSessionAttribute(String name, Object value);
        void RemoveSessionAttribute(String name);

        String GetQueryString();
        String StringDump();
        String HtmlDump();
        String DumpRequestParameters( bool htmlFormat );
        bool IsTrace();
        AwpxTrace GetTrace();

        String GetRootDirectory();
        String GetModuleId();
        String GetApplicationPath();
        String GetApplicationRelativeUrl();
        String GetApplicationId();
        String GetFullUrl();
        AwpxResponse GetResponse();
        AwpxErrors GetErrors();
        void AddError( AwpxError error );
        bool HasErrors();

        AwpxPageHandler GetRequestedRootPageHandler();
        AwpxPageHandler GetPageHandlerRendered();
        AwpxApplication GetApplication();

        TextManager GetTextManager();
        /// <summary>
        /// Each of the three text lookups has an overload taking Object[] args alongside the
        /// key-only form.
        /// </summary>
        String GetText( String key );
        String GetText( String key, Object[] args );
        String GetTextOrKey( String key );
        String GetTextOrKey( String key, Object[] args );
        String GetTextOrNull( String key );
        String GetTextOrNull( String key, Object[] args );

        bool IsTestMode();
        bool IsPostBack();

        String GetAction();
        String GetActionHandlerPath();
        bool IsHandlerForAction( AwpxPageHandler pageHandler );
        /// <summary>
        /// ConsumeAction takes an action string and returns bool, while SetActionConsumed and
        /// IsActionConsumed write and read a consumed flag directly.
        /// </summary>
        bool ConsumeAction( String action );
        void SetActionConsumed( bool actionConsumed );
        bool IsActionConsumed();
        IJIterator GetParameterNames();
        /// <summary>
        /// Overload with an includeMissing flag; AwpxRequestParameter exposes IsMissing for the
        /// same notion.
        /// </summary>
        IJIterator GetParameterNames( bool includeMissing );
        String GetRawParameter( String name );
        String[] GetRawParameterValues( String name );
        AwpxRequestParameter GetParameter( String name );

        String GetScheme();
        String GetServerName();
        int GetServerPort();
        bool IsSecure();
        AwpxClientDescriptor GetClientDescriptor();
        AwpxRequestDriverContext GetDriverContext();
    }

    /// <summary>
    /// Reached per request through GetDriverContext; covers init parameters, path mapping,
    /// resources, a temp directory, container info and a development-mode flag.
    /// </summary>
    public interface AwpxRequestDriverContext
    {
        String GetInitParameter( String paramName );
        String[] GetInitParameterNames();
        String GetRealPath( String virtualPath );
        BrileRix.Framework.IO.JInputStream GetResourceAsStream( String name );
        String GetTempDir();
        AwpxContainerInfo GetContainerInfo();
        bool IsDevelopmentMode();
    }

    /// <summary>
    /// Returned by GetParameter for one named parameter; several members take a target
    /// AwpxPageHandler, so formatting, validation and parsing are requested per target.
    /// </summary>
    public interface AwpxRequestParameter
    {
        String GetName();
        String GetValue();
        String[] GetValues();
        bool IsArray();
        bool IsChanged();
        bool IsMissing();
        String GetErrorId();
        Object GetErrorSource();
        void AddError( AwpxError error );
        AwpxErrors GetErrors();
        bool HasErrors();
        AwpxFormatter GetFormatter( AwpxPageHandler target );
        bool HasFormatter( AwpxPageHandler target );
        bool Validate( AwpxPageHandler target );
        Object GetParsedValue( AwpxPageHandler target );
        /// <summary>
        /// IsBound, GetBinding and GetTarget describe a binding, and SetBoundValue returns an
        /// Object rather than void.
        /// </summary>
        bool IsBound();
        String GetBinding();
        AwpxPageHandler GetTarget();
        Object SetBoundValue();
    }
}
