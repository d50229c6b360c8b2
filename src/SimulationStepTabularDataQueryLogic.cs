using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataSpecs;
using Melmedex.Core.Expressions;
using Melmedex.Core.Units;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Interfaces;
using Melmedex.Study.Core.Common.SimulationStep;
using Melmedex.Study.Core.Gui;
using Melmedex.Study.Core.Helpers;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.TableData;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// Logic for SimulationStep-related tabular data queries.
    /// </summary>
    public class SimulationStepTabularDataQueryLogic
    {
        #region public methods
        /// <summary>
        /// Determines whether this logic instance can provide tabular data for the given UserObject's
        /// simulation-step-related quantity.
        /// </summary>
        /// <param name="userObject">The UserObject</param>
        /// <param name="memberPath">The quantity's member path</param>
        /// <returns>True if tabular data can be provided, false otherwise.</returns>
        public static bool CanProvideTabularData(UserObject userObject, string memberPath)
        {
            if (!userObject.HasProperty(memberPath))
            {
                return false;
            }

            // Only expression-valued properties can be factored per step; other property kinds
            // have no table here.
            if (!(userObject.GetProperty(memberPath) is ExpressionCore))
            {
                return false;
            }

            var supportSimulationSteps = userObject as ISupportSimulationStep;
            if (supportSimulationSteps == null)
            {
                return false;
            }

            // Solver settings are read from the object's execution scope, so the same object type
            // can be supported in one scope and not in another.
            if (!SolverSettings.IsSimulationStepsSupported(userObject.GetExecutionScope().GetSolverSettings()))
            {
                return false;
            }

            var simulationStepExtension = supportSimulationSteps.GetSimulationStepExtension();
            // A missing extension and an unfactored one are both treated as unsupported.
            if (simulationStepExtension == null || !simulationStepExtension.IsFactored)
            {
                return false;
            }

            var dataSpec = userObject.TypeSpec.GetMember(memberPath);
            if (dataSpec == null)
            {
                return false;
            }
            // The property's spec must carry a GUI-information attribute that allows factoring; if
            // that attribute is absent, the answer is false.
            var factorable_attribute = dataSpec.GetExtensionAttributes<SpecExtensionAttribute>().OfType<ExtensionGuiInformationAttribute>().FirstOrDefault();
            return factorable_attribute != null && factorable_attribute.AllowFactoring;
        }

        /// <summary>
        /// Gets the tabular data representation for the given UserObject's property represented by memberPath.
        /// </summary>
        /// <param name="userObject">The UserObject</param>
        /// <param name="memberPath">The property's member path</param>
        /// <returns>Null if the given property is not an expression or the UserObject does not support simulation steps,
        /// otherwise the table of the property's values for each step.</returns>
        public static Table GetTabularDataTable(UserObject userObject, string memberPath)
        {
            if (!(userObject.GetProperty(memberPath) is ExpressionCore))
            {
                return null;
            }

            if (!(userObject is ISupportSimulationStep))
            {
                return null;
            }

            // The ITable2 result is cast to Table; any other implementation comes back as null.
            return GetSimulationStepFactoredPropertyTable(userObject, memberPath) as Table;
        }

        /// <summary>
        /// Gets a factored property solution table for the given property
        /// on the given UserObject that supports simulation steps.
        /// </summary>
        /// <param name="userObject">The UserObject</param>
        /// <param name="memberPath">The member path to the property</param>
        /// <returns>Table with property information for each step.</returns>
        public static ITable2 GetSimulationStepFactoredPropertyTable(UserObject userObject, string memberPath)
        {
            var table = new Table();

            if (!(userObject is ISupportSimulationStep))
            {
                // A type mismatch gives an empty table, but an expression error below gives null;
                // callers see two different "no data" results.
                return table;
            }

            var expressionCore = userObject.GetProperty(memberPath) as ExpressionCore;
            if (expressionCore == null || expressionCore.HasError)
            {
                return null;
            }

            // With a value, the second column holds the scaled quantity; without one, it holds the
            // bare factor against a unit value of 1.
            table.AddColumn("Step", "Dimensionless");
            if (expressionCore.HasValue)
            {
                table.AddColumn("Value", expressionCore.QuantityName);
            }
            else
            {
                table.AddColumn("Factor", "Dimensionless");
            }

            var solutionSteps = SolutionStep.GetSolutionStepsOrdered(userObject.GetExecutionScope());

            var col1 = new List<Quantity>();
            var col2 = new List<Quantity>();

            var stepNumber = 0;
            Quantity lockedValue = null;
            foreach (var step in solutionSteps)
            {
                // Plot Value
                table.AddRow();
                // The first row of each step carries only the step number and a null value, which
                // acts as a gap between steps' segments.
                col1.Add(new Quantity(++stepNumber, ""));
                col2.Add(null);

                // factored
                if (step.IsObjectActiveForStep(userObject, false))
                {
                    var unitAbbreviation = UnitsManager.GetUserUnitForQuantity("Dimensionless");
                    var property_expression = expressionCore.HasValue ? (Quantity)expressionCore.Value : new Quantity(1.0, unitAbbreviation);
                    var lockedInStep = step.IsObjectLocked(userObject);

                    // For a step where the object is locked, a Force-valued property gets no data
                    // rows.
                    if (!lockedInStep || !UnitsManager.GetQuantityNamesForUnit(property_expression.Unit).Contains("Force"))
                    {
                        table.AddRow();
                        // Each active step adds a point at 0 then at the step value, both with the
                        // same step number, so the plot rises vertically within a step. Example:
                        // value 10 N, factor 0.5 gives rows (step, 0 N) then (step, 5 N).
                        col1.Add(new Quantity(stepNumber, ""));

                        // Data2
                        col2.Add(new Quantity(0.0, property_expression.Unit));

                        if (lockedInStep && lockedValue == null)
                        {
                            lockedValue = new Quantity(0.0, property_expression.Unit);
                        }

                        var factorForStep = step.GetFactorForStep(userObject);

                        // Continue to the next simulation step if property is factorable or else plot the same value (for example - unlocked nodal force)
                        Quantity data = lockedInStep? lockedValue : new Quantity(property_expression.Value, property_expression.Unit) * new Quantity(factorForStep, "");

                        table.AddRow();
                        col1.Add(new Quantity(stepNumber, ""));

                        // Data2
                        col2.Add(data);
                        // Remembers this step's value so a later locked step can repeat it.
                        lockedValue = data;
                    }
                }
            }

            table.SetColumnData(0, col1);

            table.SetColumnData(1, col2);

            // Values are built in base units and converted to the user's display units only at the
            // end.
            return TableHelper.SetQuantitiesToUserUnits(table);
        }

        #endregion
    }
}
