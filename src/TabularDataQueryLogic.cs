using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Post;
using Melmedex.Study.Core.Helpers;
using Melmedex.Study.Core.Interfaces;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.SolverManager;
using Melmedex.Study.Core.TableData;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// Logic for tabular data queries.
    /// </summary>
    public class TabularDataQueryLogic
    {
        #region public methods
        /// <summary>
        /// Determines whether this logic instance can provide tabular data for the given UserObject property.
        /// </summary>
        /// <param name="userObject">The UserObject</param>
        /// <param name="memberPath">The property's member path</param>
        /// <returns>True if tabular data can be provided, false otherwise.</returns>
        public static bool CanProvideTabularData(UserObject userObject, string memberPath)
        {
            if (!userObject.HasProperty(memberPath))
            {
                return false;
            }

            // An evaluatable object with a post provider is answered by that provider alone; the
            // solver proxy is a fallback only.
            var post_provider = userObject.GetExecutionScope().GetPostProvider();
            if (post_provider != null && userObject is IEvaluatable)
            {
                return post_provider.CanProvideTabularDataForProperty(userObject, memberPath);
            }
            var solverProxy = userObject.GetProxy() as SolverProxy;
            return solverProxy != null && solverProxy.CanProvideTabularDataForProperty(userObject, memberPath);
        }

        /// <summary>
        /// Gets the tabular data representation for the given UserObject that supports evaluated data.
        /// If the given property has no evaluated data or evaluated data is not supported, an empty table is returned.
        /// </summary>
        /// <param name="userObject">The UserObject.</param>
        /// <param name="memberPath">The property's member path</param>
        /// <returns>Table containing no data if the given property has no evaluated data or evaluated data is not supported,
        /// otherwise a populated table.</returns>
        public static Table GetTabularDataTable(UserObject userObject, string memberPath)
        {
            var post_provider = userObject.GetExecutionScope().GetPostProvider();
            if (post_provider != null && userObject is IEvaluatable)
            {
                // If the provider does not return a Table, null is passed to the unit conversion.
                return TableHelper.SetQuantitiesToUserUnits(post_provider.GetTabularDataDomainForProperty(userObject, memberPath) as Table);
            }
            var solverProxy = userObject.GetProxy() as SolverProxy;
            if (solverProxy == null)
            {
                // Without a solver proxy, an empty table is returned rather than null, as the
                // summary states.
                return new Table();
            }
            return TableHelper.SetQuantitiesToUserUnits(solverProxy.GetTabularDataDomainForProperty(userObject, memberPath) as Table);
        }

        #endregion
    }
}
