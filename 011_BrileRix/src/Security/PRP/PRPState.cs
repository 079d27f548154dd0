namespace BrileRix.Security.PRP
{
    /*
     * interface PRPState
     * ===============
     * Is a main interface used to maintain and determine what is the state
     * of the PRP object (Policy, Rule, PolicyTarget)
     *
     *
     * ACTION constants can be ORced (|) as input arguments.
     */
    public interface PRPState
    {
        /// <summary>
        /// The packed state; action flags may be ORed together.
        /// </summary>
        int     GetState();
        /// <summary>
        /// Sets the action and the progress parts of the state together.
        /// </summary>
        void    SetState(int action, int progress);
        /// <summary>
        /// True only when both the action and the progress parts match.
        /// </summary>
        bool    HasState(int action, int progress);

        bool    HasActionState(int action);
        bool    HasProgressState(int progress);

        void    SetActionState(int action);
        void    SetProgressState(int progress);
    }
}
