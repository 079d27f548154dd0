namespace BrileRix.Products.Deved.Ui.Message
{
    using System;
    using BrileRix.Logging;
    using BrileRix.Framework;
    using BrileRix.Framework.Util;
    using BrileRix.Products.Deved.Model;
    using BrileRix.Products.Deved.Model.Log;
    using BrileRix.Products.Deved.Ui.Common;
    using BrileRix.Products.Deved.Ui.Operation;
    using BrileRix.Products.Deved.Ui.Util;
    using BrileRix.Awpx.Page;
    using BrileRix.Awpx.Utils;
    using BrileRix.Framework.Lang;
    using BrileRix.Util;
    using BrileRix.System_Mappings;
    using BrileRix;
    using StringBuilder = System.Text.StringBuilder;
    using String = System.String;
    using Object = System.Object;



    /// <summary>
    /// Message page handler that displays a list of messages, loading more as
    /// needed to meet the display requirements and a detail view of a single
    /// message if requested.
    /// </summary>
    public class ShowStatementPageHandler : DevedPageHandler
    {
        /// <summary>
        /// Action to execute the current expression
        /// </summary>
        public const string ACTION_EXECUTE = "execute";
        /// <summary>
        /// Action to cycle to the previous expression
        /// </summary>
        public const string ACTION_PREV_EXCH = "prevExch";
        /// <summary>
        /// Action to cycle to the next expression
        /// </summary>
        public const string ACTION_NEXT_EXCH = "nextExch";
        /// <summary>
        /// Number of messages to display simultaneously
        /// </summary>
        public const int MAX_MESSAGES_PER_PAGE = 50;
        /// <summary>
        /// Optional request parameter to specify the start time for initial URL
        /// encoded requests.  Note that this interacts with optional additional
        /// parameters endTime, faultsOnly, maxResponseTime, and minResponseTime
        /// which act like query narrowing criteria.
        /// </summary>
        public const string PARAM_START_TIME = "startTime";
        /// <summary>
        /// Optional request parameter to specify the end time for initial URL
        /// encoded requests.  
        /// </summary>
        public const string PARAM_END_TIME = "endTime";
        /// <summary>
        /// Optional request parameter to specify whether to limit the results to
        /// faults for initial URL encoded requests.
        /// </summary>
        public const string PARAM_FAULTS_ONLY = "faultsOnly";
        /// <summary>
        /// Optional request parameter to specify maximum response time (in
        /// milliseconds) for initial URL encoded requests.
        /// </summary>
        public const string PARAM_MAX_RESPONSE_TIME = "maxResponseTime";
        /// <summary>
        /// Optional request parameter to specify minimum response time (in
        /// milliseconds) for initial URL encoded requests.
        /// </summary>
        public const string PARAM_MIN_RESPONSE_TIME = "minResponseTime";
        /// <summary>
        /// Optional request parameter to force clearing the expression cookies
        /// stored on the client.
        /// </summary>
        public const string PARAM_CLEAR_COOKIES = "clearCookies";

        /// <summary>
        /// State key for the web service id when edited interactively
        /// </summary>
        public const string STATE_WEBSERVICE_ID = "wsid";
        /// <summary>
        /// State key for the operation id when edited interactively
        /// </summary>
        public const string STATE_OPERATION_ID = "opid";
        /// <summary>
        /// State key for the page number when edited interactively
        /// </summary>
        public const string STATE_PAGE = "page";
        /// <summary>
        /// State key for the expression index when edited interactively
        /// </summary>
        public const string STATE_EXPRESSION_INDEX = "exprIdx";
        /// <summary>
        /// State key for the expression when edited interactively
        /// </summary>
        public const string STATE_EXPRESSION = "expr";
        /// <summary>
        /// State key for the exchange being shown in detail when edited interactively
        /// </summary>
        public const string STATE_EXCHANGE_DETAIL = "exchangeId";

        /// <summary>
        /// Default expression if used first time
        /// </summary>
        /// <value>The last 5 minutes from the server time</value>
        public const String DEFAULT_EXPRESSION = "last(true('AFTER'),300000)";

        /// <summary>
        /// Prefix used for expression list (which is really a query history)
        /// </summary>
        public const String HISTORY_PREFIX = "SSExpr";
        /// <summary>
        /// How many expressions to remember in history
        /// </summary>
        public const int HISTORY_DEPTH = 4;
        /// <summary>
        /// Splitting expressions into a series of keys makes the query history
        /// persistent between sessions
        /// </summary>
        public const bool COOKIE_PERSISTENT = true;
        /// <summary>
        /// Age of the expression cookie keys in days
        /// </summary>
        public const long COOKIE_AGE_DAYS = 7;

        /// <summary>
        /// Prefix for name of session object holding results of queries
        /// </summary>
        public const string RESULTS_PREFIX = "SSResults-";

        /// <summary>
        /// Control whether we should be using cookies or not.
        /// </summary>
        public const bool USE_COOKIES = false;

        /// <summary>
        /// Name of the child page handler to use for showing message details
        /// </summary>
        public const string CHILD_MESSAGE_DETAIL = "msgDetail";
        /// <summary>
        /// Name of the child page handler to use for showing the list of messages
        /// </summary>
        public const string CHILD_MESSAGE_LIST = "msgList";

        private const string NEXT_WITH_LOAD = "ssNext";

        private IJList _expressions = new JArrayList();
        private ResultsHolder _results = null;
        private bool _missingData = false;
        private string _previousId = null;
        private string _nextId = null;
        private KomContainer _container = null;

        public ShowStatementPageHandler()
        {
            _AP_Init();
        }
        /// <summary>
        /// Time-range URL parameters take priority over a stored detail selection, so a link that
        /// carries startTime always opens the list view.
        /// </summary>
        public virtual bool IsShowDetail()
        {
            return GetNavigationStateAttribute(STATE_EXCHANGE_DETAIL) != null
                && GetRequestContext().GetRawParameter(PARAM_START_TIME) == null;
        }

        public virtual void SetExchangeId(String id)
        {
            if (id != null)
            {
                SetNavigationStateAttribute(STATE_EXCHANGE_DETAIL, id);
            }
        }

        public virtual String GetExchangeId()
        {
            return GetNavigationStateAttribute(STATE_EXCHANGE_DETAIL);
        }

        public virtual void SetNextId(String id)
        {
            _nextId = id;
        }

        public virtual String GetNextId()
        {
            return _nextId;
        }

        public virtual void SetPreviousId(String id)
        {
            _previousId = id;
        }

        public virtual String GetPreviousId()
        {
            return _previousId;
        }

        public virtual bool HasNextExchange()
        {
            return _nextId != null;
        }

        public virtual bool HasPreviousExchange()
        {
            return _previousId != null;
        }

        public override void Init()
        {
            base.Init();

            _container = KomContainerFactory.GetContainer();

            AddChildNamePrefix(CHILD_MESSAGE_DETAIL, "");
            AddChildNamePrefix(CHILD_MESSAGE_LIST, "");

            if (IsShowDetail())
            {
                MessageDetailPageHandler detail = (MessageDetailPageHandler)
                        AddChildOfType(CHILD_MESSAGE_DETAIL,
                                typeof(MessageDetailPageHandler));
                detail.SetShowOperation(!IsOperation());
            }
            else
            {
                MessageListPageHandler list = (MessageListPageHandler)
                    AddChildOfType(CHILD_MESSAGE_LIST,
                                typeof(MessageListPageHandler));
                list.SetShowOperation(!IsOperation());
            }

            LoadExpressions();

            // A URL time range replaces the navigation state. It clears any detail selection,
            // builds a new expression, drops the cached results for it and returns to page 0.
            if (GetRequestContext().GetRawParameter(PARAM_START_TIME) != null)
            {
                RemoveNavigationStateAttribute(STATE_EXCHANGE_DETAIL);

                String startTime = GetRequestContext().GetRawParameter(PARAM_START_TIME);
                String endTime = GetRequestContext().GetRawParameter(PARAM_END_TIME);
                String faultsOnly = GetRequestContext().GetRawParameter(PARAM_FAULTS_ONLY);
                String maxResponseTime =
                        GetRequestContext().GetRawParameter(PARAM_MAX_RESPONSE_TIME);
                String minResponseTime =
                        GetRequestContext().GetRawParameter(PARAM_MIN_RESPONSE_TIME);

                // startTime and endTime are epoch milliseconds. A missing endTime leaves the range
                // open: the expression then takes every message since startTime.
                JDate startDate = new JDate(JLong.ParseLong(startTime.Trim()));
                JDate endDate = endTime == null ? null : new JDate(JLong.ParseLong(endTime.Trim()));

                bool faults = false;
                if (faultsOnly != null)
                {
                    faults = JBoolean.ValueOf(faultsOnly).BooleanValue();
                }
                StringBuilder expr = new StringBuilder();
                expr.Append(endDate == null ? "since(true('AFTER')," : "between(true('RANGE'),");
                expr.Append(GetDateTime(startDate));
                if (endDate != null)
                {
                    expr.Append(",'AND',");
                    expr.Append(GetDateTime(endDate));
                }
                expr.Append(")");

                // A value of "0" or an absent parameter means no bound. Any other value must parse
                // as a long.
                if (minResponseTime != null && !minResponseTime.Equals("0"))
                {
                    long minResponse = JLong.ParseLong(minResponseTime.Trim());
                    expr.Append(" AND responseTime() GE " + minResponse + " * 1");
                }

                if (maxResponseTime != null && !maxResponseTime.Equals("0"))
                {
                    long maxResponse = JLong.ParseLong(maxResponseTime.Trim());
                    expr.Append(" AND responseTime() LE " + maxResponse + " * 1");
                }

                // With faultsOnly absent or false, the expression always narrows to valid
                // responses, so leaving the parameter out never returns faults and successes
                // together.
                if (faults)
                {
                    expr.Append(" AND responseType() = 'Fault' AND true('ANY_FAULT')");
                }
                else
                {
                    expr.Append(" AND responseType() = 'Valid'");
                }

                DevedLogger.GetLogger().Fine("Executing expression from parameter: " + expr);

                SetExpression(expr.ToString());

                GetRequestContext().RemoveSessionAttribute(GetResultsSessionName());

                ResetPage();
                SaveExpressions();
            }
        }


        /// <summary>
        /// Converts an instant into the dateTime('days','hh:mm:ss AM|PM') form used in expressions.
        /// Days is the count of calendar days from today, for example -7 for a week ago; a day
        /// after today is moved a week back. The numeric calendar field indexes are passed through
        /// as they stand.
        /// </summary>
        private String GetDateTime(JDate time)
        {
            JCalendar now = JCalendar.GetInstance(
                GetRequestContext().GetTimeZone());
            JCalendar calendar = JCalendar.GetInstance(
                GetRequestContext().GetTimeZone());
            calendar.SetTime(time);

            int days = (calendar.GetDateTime().Date
                - now.GetDateTime().Date).Days;
            if (days > 0)
            {
                days -= 7;
            }
            int hour = calendar.Get(8);
            int minute = calendar.Get(9);
            int second = calendar.Get(10);
            int meridian = calendar.Get(14);

            StringBuilder expr = new StringBuilder();
            expr.Append("dateTime('").Append(days).Append("','");
            // Each part is zero-padded to two digits, so 9 becomes "09".
            expr.Append(Support.ToString(hour < 10 ? "0" : "")).Append(hour).Append(':');
            expr.Append(Support.ToString(minute < 10 ? "0" : "")).Append(minute).Append(':');
            expr.Append(Support.ToString(second < 10 ? "0" : "")).Append(second).Append(' ');
            expr.Append(meridian == 0 ? "AM" : "PM");
            expr.Append("')");

            return expr.ToString();
        }

        public virtual MessageListPageHandler GetMessageList()
        {
            return (MessageListPageHandler)GetChild(CHILD_MESSAGE_LIST);
        }

        public virtual MessageDetailPageHandler GetMessageDetail()
        {
            return (MessageDetailPageHandler)GetChild(CHILD_MESSAGE_DETAIL);
        }

        /// <summary>
        /// Operation pages and web-service pages keep separate histories under "op" and "ws"
        /// prefixed keys.
        /// </summary>
        private String GetHistoryPrefix()
        {
            return (Support.ToString((IsOperation() ? "op" : "ws"))) + (Support.ToString(HISTORY_PREFIX));
        }

        /// <summary>
        /// History order is the active expression from navigation state first, then the session
        /// history.
        /// </summary>
        private void LoadExpressions()
        {
            bool isBlank;

            /*
             * The goal in this method is to create a list of max
             * HISTORY_DEPTH expressions to show in the drop down,
             * used for an expression history.  The storage order
             * for last run expressions is (a) the running state key
             * with the active expression and (b) the kom session.
             */
            LoadExpressionsFromSession();

            // The active expression is stored Radix64-encoded in navigation state. Undecodable
            // values are ignored, leaving only the session history.
            String exprKey = GetNavigationStateAttribute(STATE_EXPRESSION);
            isBlank = exprKey == null;
            if (!isBlank)
            {
                try
                {
                    String expr = StringSupport.CreateString(Radix64.Radix64ToBytes(exprKey));
                    expr = expr.Trim();
                    // The active expression is moved to the front of the history, or added there
                    // if it is new, so index 0 is always the one being run.
                    isBlank = !_expressions.Contains(expr);
                    if (!isBlank)
                    {
                        _expressions.Remove(expr);
                    }
                    DevedLogger.GetLogger().Fine("Found active expression [" + expr + "]");
                    _expressions.Add(0, expr);
                }
                catch (Exception e)
                {
                    // Ignore and move on
                }
            }
        }

        private void LoadExpressionsFromCookie()
        {
            // Reads keys 0 through HISTORY_DEPTH inclusive, which is up to five cookies, skipping
            // duplicates and entries that cannot be decoded.
            for (int i = 0; i <= HISTORY_DEPTH; i++)
            {
                String key = GetHistoryPrefix() + i;
                String encoded = GetRequestContext().GetCookie(key);
                if (encoded != null)
                {
                    try
                    {
                        String expr = StringSupport.CreateString(Radix64.Radix64ToBytes(encoded));
                        if (!_expressions.Contains(expr))
                        {
                            DevedLogger.GetLogger().Fine("Found historic expression from cookie [" + expr + "]");
                            _expressions.Add(expr);
                        }
                    }
                    catch (Exception e)
                    {
                        // Ignore and move on
                    }
                }
            }
        }

        private void LoadExpressionsFromSession()
        {
            String key = GetHistoryPrefix();
            IJList history = (IJList)GetRequestContext().GetSessionAttribute(key);
            if (history != null)
            {
                IJIterator iterator = history.Iterator();
                for (int index = 0; iterator.HasNext(); index++)
                {
                    String expr = (String)iterator.Next();
                    if (!_expressions.Contains(expr))
                    {
                        DevedLogger.GetLogger().Fine("Found historic expression from session [" + expr + "]");
                        _expressions.Add(expr);
                    }
                    // Stops once HISTORY_DEPTH entries are present. Because the active expression
                    // may already be in the list, the session can add fewer.
                    if (_expressions.Size() >= HISTORY_DEPTH)
                    {
                        break;
                    }
                }
            }
        }

        private void SaveExpressions()
        {
            // isBlank is always true here, so history is saved only to the session.
            bool isBlank = true;

            if (isBlank)
            {
                SaveExpressionsToSession();
            }
            else
            {
                SaveExpressionsToCookies();
            }
        }

        private void SaveExpressionsToCookies()
        {
            AwpxResponse response = GetRequestContext().GetResponse();
            int last = _expressions.Size() - 1;
            JDate now = new JDate();
            // A date ten seconds in the past is used as the expiry when a cookie should be
            // deleted.
            JDate past = new JDate(now.GetTime() - 10000);
            JDate future = new JDate(now.GetTime() + COOKIE_AGE_DAYS * 24 * 60 * 60 * 1000);
            // The index is capped at HISTORY_DEPTH inclusive. With 7 expressions, indices 0
            // through 4 are written, and an empty list writes nothing.
            int end = HISTORY_DEPTH < last ? HISTORY_DEPTH : last;
            for (int index = 0; index <= end; index++)
            {
                String key = GetHistoryPrefix() + index;
                String expr = (String)_expressions.Get(index);
                DevedLogger.GetLogger().Fine("Saving expression in cookie " + index + " [" + Support.ToString(expr) + "]");
                String encoded = Radix64.BytesToRadix64(StringSupport.GetBytes(expr));
                JDate time = future;
                if (GetRequestContext().GetRawParameter(PARAM_CLEAR_COOKIES) != null)
                {
                    time = past;
                }
                // Without an active expression in navigation state, the front cookie is expired
                // rather than kept.
                if (index == 0 && GetNavigationStateAttribute(STATE_EXPRESSION) == null)
                {
                    time = past;
                }
                response.AddCookie(key, encoded, time);
            }
        }

        private void SaveExpressionsToSession()
        {
            IJList hist = new JArrayList(_expressions.Size());
            String key = GetHistoryPrefix();
            int last = _expressions.Size() - 1;
            // The same bound as for cookies applies, so up to HISTORY_DEPTH + 1 entries are kept
            // in the session list.
            int end = HISTORY_DEPTH < last ? HISTORY_DEPTH : last;
            for (int index = 0; index <= end; index++)
            {
                String expr = (String)_expressions.Get(index);
                DevedLogger.GetLogger().Fine("Saving expression in session " + index + " [" + Support.ToString(expr) + "]");
                hist.Add(expr);
            }
            GetRequestContext().SetSessionAttribute(key, hist);
        }

        public virtual bool IsOperation()
        {
            return GetOperationId() != null;
        }

        public virtual String GetOperationId()
        {
            return GetNavigationStateAttribute(STATE_OPERATION_ID);
        }

        public virtual String GetWebServiceId()
        {
            String serviceId = GetNavigationStateAttribute(STATE_WEBSERVICE_ID);
            if (serviceId == null && IsOperation())
            {
                String operationId = GetOperationId();
                serviceId = KomUtils.GetServiceId(operationId);
            }
            return serviceId;
        }

        public virtual KomWebService GetWebService()
        {
            return _container.GetWebService(GetWebServiceId());
        }

        public virtual KomLog GetLog()
        {
            return GetWebService().GetLog();
        }

        public virtual IJList GetPropertyDefs()
        {
            IJList propertyDefs = new JArrayList(0);

            return propertyDefs;

        }

        public virtual IJList GetExpressions()
        {
            return _expressions;
        }

        /// <summary>
        /// A new expression is trimmed and put at the front of the history, and it becomes the
        /// encoded active state. The duplicate check uses the untrimmed value, so padded input
        /// never matches an existing entry. An existing expression only moves the index and stays
        /// in its place.
        /// </summary>
        public virtual void SetExpression(String value)
        {
            if (value == null)
            {
                return;
            }
            int index = _expressions.IndexOf(value);
            if (index == -1)
            {
                DevedLogger.GetLogger().Fine("Setting new expression: " + Support.ToString(value));
                _expressions.Add(0, value.Trim());
                SetNavigationStateAttribute(STATE_EXPRESSION, Radix64.BytesToRadix64(StringSupport.GetBytes(value)));
                SetExpressionIndex(0);
            }
            else
            {
                DevedLogger.GetLogger().Fine("Setting existing expression at index '" + index + "': " + Support.ToString(value));
                SetExpressionIndex(index);
            }
        }

        public virtual String GetExpression()
        {
            return (String)_expressions.Get(GetExpressionIndex());
        }

        public virtual int GetExpressionIndex()
        {
            String index = GetNavigationStateAttribute(STATE_EXPRESSION_INDEX);
            if (index == null)
            {
                return 0;
            }
            return JInteger.ParseInt(index);
        }

        /// <summary>
        /// Index 0 is represented by the absence of the state key. Out-of-range values collapse to
        /// 0 instead of failing.
        /// </summary>
        public virtual void SetExpressionIndex(int idx)
        {
            bool blank = idx >= 0 && idx < _expressions.Size();
            if (!blank)
            {
                idx = 0;
            }
            blank = idx == 0;
            if (blank)
            {
                RemoveNavigationStateAttribute(STATE_EXPRESSION_INDEX);
            }
            else
            {
                SetNavigationStateAttribute(STATE_EXPRESSION_INDEX,
                        JInteger.ToString(idx));
            }
        }

        /// <summary>
        /// Index 0 is the newest entry. "Next" moves toward newer entries and "previous" moves
        /// toward older ones.
        /// </summary>
        public virtual bool HasNextExpr()
        {
            return GetExpressionIndex() > 0;
        }

        public virtual bool HasPrevExpr()
        {
            return GetExpressionIndex() < _expressions.Size() - 1;
        }

        public virtual bool IsMissingData()
        {
            return _results.IsMissing();
        }

        public virtual IJList GetPages()
        {
            IJList list = new JArrayList();
            for (int i = 0; i <= GetMaxLoadedPage(); i++)
            {
                list.Add(new JInteger(i));
            }
            return list;
        }

        /// <summary>
        /// A non-numeric page value in state throws on parse.
        /// </summary>
        public virtual int GetCurrentPage()
        {
            String page = GetNavigationStateAttribute(STATE_PAGE);
            if (page != null && page.Length > 0)
            {
                return JInteger.ParseInt(page.Trim());
            }
            return 0; // first page
        }

        /// <summary>
        /// The page count is derived from the loaded results only. For example, 101 results gives
        /// pages 0 to 2, and an empty list still gives page 0.
        /// </summary>
        public virtual int GetMaxLoadedPage()
        {
            int size = _results.GetResults().Size();
            if (size == 0)
            {
                return 0;
            }
            else
            {
                return (size - 1) / MAX_MESSAGES_PER_PAGE;
            }
        }

        public virtual void ResetPage()
        {
            RemoveNavigationStateAttribute(STATE_PAGE);
        }

        /// <summary>
        /// Negative page numbers are rejected. The upper end is not checked, so Validate handles
        /// pages that run past the results.
        /// </summary>
        public virtual void SetCurrentPage(int page)
        {
            if (page < 0)
            {
                throw new InvalidOperationException("Invalid page number: "
                        + page);
            }
            SetNavigationStateAttribute(STATE_PAGE, JInteger.ToString(page));
        }

        public virtual bool HasMorePages()
        {
            return _results.HasMore();
        }

        private void FetchNextPage()
        {
            // The only reason this is in a try block is to make sure it goes to
            // the error page
            try
            {
                ShowStatementExpressionEvaluator eval =
                        new ShowStatementExpressionEvaluator(GetExpression(), GetRequestContext().GetTimeZone());
                KomQuery query = eval.CreateQuery(GetLog());
                if (IsOperation())
                {
                    String operationId = GetOperationId();
                    String operationName = KomUtils
                      .GetOperationName(operationId);
                    query.AddConjunct(new EQCriterion(
                      KomPredefinedProperty.OPERATION,
                      new KomQueryValue(operationName)));
                }

                DevedLogger.GetLogger().Fine("Expression result: " + Support.ToString(eval));
                // One row more than a page is requested. Getting MAX_MESSAGES_PER_PAGE + 1 rows is
                // how the code detects that more data exists, without running a count query.
                query.SetMaximumReturned(MAX_MESSAGES_PER_PAGE + 1);
                int size = _results.GetResults().Size();
                // For each batch after the first, the query is keyed to the id of the last
                // exchange already loaded, with that exchange excluded, so no exchange is repeated
                // across batches.
                if (size > 0)
                {
                    KomExchange exch = (KomExchange)_results.GetResults().Get(size - 1);
                    query.SetEndId(exch.GetId());
                    query.SetEndInclusive(false);
                    DevedLogger.GetLogger().Fine("Requesting data ending at: " + Support.ToString(exch.GetId()));
                }
                else
                {
                    DevedLogger.GetLogger().Fine("Requesting first page of data");
                }
                query.SetSearchDirection(1);
                KomQueryResult result = query.Execute();
                /*
                 * We are missing data if we queried for more than one page of data
                 * to fill this one
                 */
                _results.SetMissing(result.IsQueryTruncated() > 0);
                IJList list = result.GetResults();
                // The query runs with search direction 1 and its results are reversed before being
                // appended. The list order therefore depends on both steps together.
                JCollections.Reverse(list);
                /*
                 * We have more data if a full page of MAX_MESSAGES_PER_PAGE + 1
                 * was retrieved.
                 */
                _results.SetMore(list.Size() >= MAX_MESSAGES_PER_PAGE + 1);
                DevedLogger.GetLogger().Fine("Query returned " + list.Size() + " results");
                /*
                 * The last message is extraneous, if we have more results for
                 * future pages.
                 */
                if (_results.HasMore())
                {
                    list.Remove(list.Size() - 1);
                }
                // Results build up across requests in the session holder. Pages are slices of this
                // growing list, so earlier pages never trigger a new query.
                _results.GetResults().AddAll(list);
            }
            catch (Exception ex)
            {
                // Every failure is wrapped in AwpxException so it reaches the error page. If the
                // wrapping returns the same instance, it is rethrown with its stack preserved.
                Exception ex1 = new AwpxException(ex);
                if (ex1 == ex)
                {
                    throw;
                }
                throw ex1;
            }
        }

        /// <summary>
        /// The session key includes the expression text, so each expression and service or
        /// operation has its own cached results. Changing the expression or its index therefore
        /// switches to a different cache entry.
        /// </summary>
        public virtual String GetResultsSessionName()
        {
            if (IsOperation())
            {
                return Support.ToString(RESULTS_PREFIX) + (Support.ToString(GetOperationId())) + ("-") + (Support.ToString(GetExpression()));
            }
            else
            {
                return Support.ToString(RESULTS_PREFIX) + (Support.ToString(GetWebServiceId())) + ("-") + (Support.ToString(GetExpression()));
            }
        }

        public override AwpxForward Validate(AwpxErrors errors)
        {
            // The default expression is installed only when there is no history at all. It is
            // inserted at index 0 and also stored as the active expression state.
            if (_expressions.IsEmpty())
            {
                DevedLogger.GetLogger().Fine("No expressions using default: " + Support.ToString(DEFAULT_EXPRESSION));
                SetExpression(DEFAULT_EXPRESSION);
            }

            // The index comes from navigation state and can be out of range for the current
            // history, for example after the session history was lost. It is reset so that
            // GetExpression cannot index past the list.
            if (GetExpressionIndex() < 0 || GetExpressionIndex() >= _expressions.Size())
            {
                DevedLogger.GetLogger().Fine("Invalid expression index '" + GetExpressionIndex() + "': Resetting");
                SetExpressionIndex(0);
            }

            /*
             * if we are applying a new expression, then we don't want to do the normal
             * processing
             */
            if (!GetRequestContext().IsHandlerForAction(this) || !ACTION_EXECUTE.Equals(GetRequestContext().GetAction()))
            {
                // Cached results are read and paged, and the neighbours of the shown exchange
                // found, unless a new expression is run: its handler clears the cache and
                // redirects instead.
                _results = (ResultsHolder)GetRequestContext().GetSessionAttribute(
                    GetResultsSessionName());

                if (_results == null)
                {
                    DevedLogger.GetLogger().Fine("No session results found");
                    _results = new ResultsHolder();
                    ResetPage();
                }
                else
                {
                    DevedLogger.GetLogger().Fine("Found session results");
                }

                if (IsShowDetail())
                {
                    // The sentinel means "go one past the last loaded exchange", so the page is
                    // advanced before begin and end are computed. That makes the range check below
                    // fetch the next batch unless it is already loaded.
                    if (NEXT_WITH_LOAD.Equals(GetExchangeId()))
                    {
                        SetCurrentPage(GetCurrentPage() + 1);
                    }
                }

                int size = _results.GetResults().Size();
                int begin = GetCurrentPage() * MAX_MESSAGES_PER_PAGE;
                int end = begin + MAX_MESSAGES_PER_PAGE;
                // A fetch happens when the current page is not fully covered by loaded results.
                // For example, on page 1 with 60 results loaded, begin is 50 and end is 100, so
                // another batch is requested if HasMore is still true. Only one batch is fetched
                // per request.
                if (begin > size || end > size)
                {
                    if (_results.HasMore())
                    {
                        FetchNextPage();
                    }
                    else
                    {
                        // When no more data exists and the page starts past the loaded results,
                        // the view falls back to page 0. A page that is only partly filled is
                        // shown as it is.
                        if (begin > size)
                        {
                            /*
                             * If we are on a page that has results for some
                             * reason (our query has been limited to a range,
                             * and we are on a page that ends too early), then
                             * we move back to the first page.
                             */
                            begin = 0;
                            end = MAX_MESSAGES_PER_PAGE;
                            ResetPage();
                        }
                    }
                }

                if (!IsShowDetail())
                {
                    /*
                     * Add list of messages
                     */
                    IJList list = _results.GetResults();
                    // Clamps the end of the visible slice to the loaded results. For example,
                    // begin 50, end 100 and 73 loaded gives SubList(50, 73).
                    int lastIndex = end < list.Size()
                            ? end - 1
                            : list.Size() - 1;
                    GetMessageList().SetExchanges(list.SubList(begin, lastIndex + 1));
                }
                else
                {
                    /*
                     * Add exchange if one is selected
                     */
                    String selectedId = GetExchangeId();
                    IJList list = _results.GetResults();
                    // Handles the sentinel case. The advanced page begins one past the exchange
                    // that was selected before, so list[begin - 1] is that exchange, list[begin]
                    // is the first one of the next batch (loaded now or, when the address is
                    // loaded again, by an earlier request), and list[begin + 1] is the next one if
                    // it exists. When the list holds nothing at begin, the sentinel matches no
                    // exchange below and the list view is shown. The sentinel is then replaced by
                    // the selected exchange's id, so the page's links neither advance nor fetch
                    // again.
                    if (NEXT_WITH_LOAD.Equals(GetExchangeId()) && begin > 0 && begin < list.Size())
                    {
                        KomExchange previous =
                                (KomExchange)list.Get(begin - 1);
                        KomExchange selected =
                                (KomExchange)list.Get(begin);
                        KomExchange next =
                                (KomExchange)(list.Size() > begin + 1
                                        ? list.Get(begin + 1)
                                        : null);
                        SetDetailExchange(selected);
                        SetExchangeId(selected.GetId());
                        _previousId = previous.GetId();
                        _nextId = next != null ? next.GetId() : null;
                    }
                    else
                    {
                        IJIterator iterator =
                                _results.GetResults().Iterator();
                        for (int index = 0; iterator.HasNext(); index++)
                        {
                            KomExchange exch =
                                    (KomExchange)iterator.Next();
                            if (selectedId.Equals(exch.GetId()))
                            {
                                SetDetailExchange(exch);
                                KomExchange last =
                                    (KomExchange)(index > 0
                                            ? _results.GetResults().Get(
                                                    index - 1)
                                            : null);
                                if (last != null)
                                {
                                    // Records the neighbour before the selected exchange so the
                                    // "previous" action can move back to it. At index 0 nothing is
                                    // set, so the previous action has no target.
                                    _previousId = last.GetId();
                                }
                                // When the selected exchange is the last one loaded but the query
                                // reported more, the next id becomes the NEXT_WITH_LOAD sentinel
                                // instead of a real id. On the next request this makes Validate
                                // advance the page, fetch another batch, and select the first
                                // exchange of that batch.
                                if (!iterator.HasNext() && _results.HasMore())
                                {
                                    _nextId = NEXT_WITH_LOAD;
                                }
                                else if (iterator.HasNext())
                                {
                                    _nextId = ((KomExchange)_results
                                            .GetResults().Get(index + 1))
                                            .GetId();
                                }
                                break;
                            }
                        }
                    }

                    // A detail view whose id is no longer among the loaded results drops the
                    // detail state and redirects, so the request is served again as the list view.
                    if (GetMessageDetail().GetExchange() == null)
                    {
                        /*
                         * If we didn't find the exchange, the user has
                         * redirected to another page, and we should redirect
                         * to our page with the default behavior.
                         */
                        RemoveNavigationStateAttribute(STATE_EXCHANGE_DETAIL);
                        return CreateRedirectToSelf();
                    }
                }

                /*
                 * Make sure to store our results the end of the processing
                 * sequence
                 */
                GetRequestContext().SetSessionAttribute(
                    GetResultsSessionName(), _results);
            }

            return null;
        }

        /// <summary>
        /// For an operation view, the selected exchange id is also pushed to the operation toolbar,
        /// found through the grandparent handler. Both the parent and the grandparent may be
        /// missing.
        /// </summary>
        private void SetDetailExchange(KomExchange exchange)
        {
            GetMessageDetail().SetExchange(exchange);
            if (IsOperation())
            {
                AwpxPageHandler parent = GetParent();
                if (parent != null)
                {
                    AwpxPageHandler grandparent = parent.GetParent();
                    if (grandparent != null)
                    {
                        OperationToolbarPageHandler toolbar = (OperationToolbarPageHandler)
                            grandparent.GetChild(DevedPageHandler.MakePageHandlerName(typeof(OperationToolbarPageHandler)));
                        if (exchange != null)
                        {
                            toolbar.SetExchangeId(exchange.GetId());
                        }
                        else
                        {
                            toolbar.SetExchangeId(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every action ends in a redirect to this page, so the actual work happens in Validate on
        /// the following request.
        /// </summary>
        public override AwpxForward DefaultHandler()
        {
            if (GetRequestContext().ConsumeAction(ACTION_EXECUTE))
            {
                /*
                 * If the user edits an expression, we replace the old one with the
                 * new by removing the old one and resetting to position zero in the
                 * history array. Note that this operation occurs whether the
                 * expression is new or if it exists already.
                 */
                if (GetExpressionIndex() > 0)
                {
                    String expr = (String)_expressions.Remove(GetExpressionIndex());
                    SetExpression(expr);
                }
                SetExpressionIndex(0);
                SaveExpressions();
                ResetPage();
                // The cached results for the expression are dropped so it is queried again from
                // scratch.
                GetRequestContext().RemoveSessionAttribute(
                    GetResultsSessionName());
            }
            else if (GetRequestContext().ConsumeAction(ACTION_PREV_EXCH))
            {
                // Previous and next ids are set during Validate. An action with no neighbour
                // passes null, which SetExchangeId ignores.
                SetExchangeId(GetPreviousId());
            }
            else if (GetRequestContext().ConsumeAction(ACTION_NEXT_EXCH))
            {
                SetExchangeId(GetNextId());
            }
            return CreateRedirectToSelf();
        }

        private void _AP_Init()
        {
            _expressions = new JArrayList();
            _results = null;
            _missingData = false;
            _previousId = null;
            _nextId = null;
            _container = null;
        }

        public class PropertyDef
        {
            private string _op;
            private string _name;
            private bool _numeric;
            public PropertyDef(string op, string name, bool numeric)
            {
                _AP_Init();
                _op = op;
                _name = name;
                _numeric = numeric;
            }

            public virtual string GetOp()
            {
                return _op;
            }

            public virtual string GetName()
            {
                return _name;
            }

            public virtual bool IsNumeric()
            {
                return _numeric;
            }
            private void _AP_Init()
            {
                _op = null;
                _name = null;
                _numeric = false;
            }
        }


        public class ResultsHolder
        {
            private IJList _results;
            private bool _hasMore;
            private bool _missing;
            private bool _new;
            public ResultsHolder()
            {
                _AP_Init();
            }

            public virtual IJList GetResults()
            {
                return _results;
            }

            public virtual void SetMore(bool hasMore)
            {
                _hasMore = hasMore;
            }

            public virtual bool HasMore()
            {
                return _hasMore;
            }

            public virtual void SetMissing(bool missing)
            {
                _missing = missing;
            }

            public virtual bool IsMissing()
            {
                return _missing;
            }
            private void _AP_Init()
            {
                _results = new JArrayList();
                // A new holder assumes more data is available, which makes the first Validate
                // always run a fetch.
                _hasMore = true;
                _missing = false;
                _new = true;
            }
        }

    }


}
