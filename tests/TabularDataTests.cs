/*
 * Tests two tabular-data queries. TabularDataQueryLogic gives a property's table from the object's
 * post provider or from its solver proxy. SimulationStepTabularDataQueryLogic spreads a factored
 * load property over the simulation steps of its execution scope. ForceTable builds one-row tables
 * in kN. FactoredLoad builds a load that meets every condition the step query checks, so that
 * StepFactoredDataIsRefused can break those conditions one at a time. AddStep appends steps in
 * order.
 */
using System.Linq;
using Melmedex.Core.Expressions;
using Melmedex.Core.Units;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Post;
using Melmedex.Study.Core.Common.SimulationStep;
using Melmedex.Study.Core.Gui;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.SolverManager;
using Melmedex.Study.Core.TableData;
using Xunit;

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    public class TabularDataTests
    {
        private static Table ForceTable(double kiloNewtons)
        {
            var table = new Table();
            table.AddColumn("Force", "Force");
            table.AddRow();
            table.SetColumnData(0, new[] { new Quantity(kiloNewtons, "kN") });
            return table;
        }

        /// <summary>
        /// Renders one column as space-separated value and unit, with "-" for an empty cell; a 2 kN
        /// cell comes back as "2000N", so the asserts expect values converted to N.
        /// </summary>
        private static string Rows(Table table, int column) =>
            string.Join(" ", table.Columns[column].Data.Select(q => q == null ? "-" : $"{q.Value}{q.Unit}"));

        [Fact]
        public void TabularDataFromPostProviderOrSolverProxy()
        {
            var post = new PostProvider();
            var proxy = new SolverProxy();
            // Result implements IEvaluatable and the reaction does not, and both share the same
            // post provider and proxy; the asserts show the result answered by the post provider
            // and the reaction by the proxy.
            var result = new Result("Deformation") { ExecutionScope = new ExecutionScope(postProvider: post), Proxy = proxy };
            var reaction = new UserObject("Reaction") { ExecutionScope = new ExecutionScope(postProvider: post), Proxy = proxy };
            foreach (var item in new[] { result, reaction })
            {
                // Both properties exist with null values, while "Average" is never set, so one
                // case lacks the property entirely.
                item.SetProperty("Maximum", null);
                item.SetProperty("Minimum", null);
            }
            post.SetTabularData(result, "Maximum", ForceTable(2));
            proxy.SetTabularData(result, "Minimum", ForceTable(3));
            proxy.SetTabularData(reaction, "Maximum", ForceTable(4));

            Assert.True(TabularDataQueryLogic.CanProvideTabularData(result, "Maximum"));
            Assert.Equal("2000N", Rows(TabularDataQueryLogic.GetTabularDataTable(result, "Maximum"), 0));
            // The result's Minimum table is held only by the proxy, which is not consulted for the
            // result.
            Assert.False(TabularDataQueryLogic.CanProvideTabularData(result, "Minimum"));
            Assert.True(TabularDataQueryLogic.CanProvideTabularData(reaction, "Maximum"));
            Assert.Equal("4000N", Rows(TabularDataQueryLogic.GetTabularDataTable(reaction, "Maximum"), 0));
            Assert.False(TabularDataQueryLogic.CanProvideTabularData(reaction, "Minimum"));
            Assert.False(TabularDataQueryLogic.CanProvideTabularData(reaction, "Average"));

            // Without a proxy the reaction is refused, and its table comes back empty rather than
            // null.
            reaction.Proxy = null;
            Assert.False(TabularDataQueryLogic.CanProvideTabularData(reaction, "Maximum"));
            Assert.Empty(TabularDataQueryLogic.GetTabularDataTable(reaction, "Maximum").Columns);
        }

        /// <summary>
        /// The scope's solver supports steps, the load is marked factored, and Magnitude is a
        /// member that allows factoring; a null value is used for the factor-only table.
        /// </summary>
        private static Load FactoredLoad(Quantity value, out ExecutionScope scope)
        {
            scope = new ExecutionScope(new SolverSettings { SupportsSimulationSteps = true });
            var load = new Load("Force") { ExecutionScope = scope };
            load.GetSimulationStepExtension().IsFactored = true;
            load.TypeSpec.AddMember("Magnitude", new ExtensionGuiInformationAttribute { AllowFactoring = true });
            load.SetProperty("Magnitude", new ExpressionCore(value));
            return load;
        }

        private static SolutionStep AddStep(ExecutionScope scope, Load load = null, double factor = 0, bool locked = false)
        {
            var step = new SolutionStep();
            if (load != null)
                step.Activate(load, factor, locked);
            // The order of AddStep calls is the step order the asserts count from 1.
            scope.Steps.Add(step);
            return step;
        }

        [Fact]
        public void StepFactoredTable()
        {
            var load = FactoredLoad(new Quantity(10, "N"), out var scope);
            // Step 1 scales the 10 N magnitude by 0.5, and step 2 is locked.
            AddStep(scope, load, 0.5);
            AddStep(scope, load, 1.0, locked: true);
            AddStep(scope);

            Assert.True(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Magnitude"));
            var table = SimulationStepTabularDataQueryLogic.GetTabularDataTable(load, "Magnitude");
            Assert.Equal(new[] { "Step", "Value" }, table.Columns.Select(c => c.Name));
            // Step 1 expands to three rows, while locked step 2 and inactive step 3 get one row
            // each, for 5 rows in all.
            Assert.Equal("1 1 1 2 3", Rows(table, 0));
            // The first step runs from 0N to 0.5 × 10 N = 5N after an empty first row; the
            // remaining rows have no value.
            Assert.Equal("- 0N 5N - -", Rows(table, 1));
            Assert.Equal(5, table.RowCount);
        }

        [Fact]
        public void StepFactoredDataIsRefused()
        {
            var load = FactoredLoad(new Quantity(10, "N"), out var scope);
            load.SetProperty("Label", "Clamp");
            load.TypeSpec.AddMember("Preload", new ExtensionGuiInformationAttribute { AllowFactoring = false });
            load.SetProperty("Preload", new ExpressionCore(new Quantity(1, "N")));
            load.SetProperty("Offset", new ExpressionCore(new Quantity(1, "mm")));
            var plain = new UserObject("Force") { ExecutionScope = scope };
            plain.SetProperty("Magnitude", new ExpressionCore(new Quantity(10, "N")));

            // A string property, a member with AllowFactoring false, a member never added to the
            // TypeSpec, and an object that is not a Load are each refused.
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Label"));
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Preload"));
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Offset"));
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(plain, "Magnitude"));
            // For an object that cannot be factored the table is null, not empty.
            Assert.Null(SimulationStepTabularDataQueryLogic.GetTabularDataTable(plain, "Magnitude"));
            load.GetSimulationStepExtension().IsFactored = false;
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Magnitude"));
            load.GetSimulationStepExtension().IsFactored = true;
            // The load is still factored, but solver settings without step support make the query
            // refuse it.
            load.ExecutionScope = new ExecutionScope(new SolverSettings());
            Assert.False(SimulationStepTabularDataQueryLogic.CanProvideTabularData(load, "Magnitude"));
        }

        [Fact]
        public void StepTableFactorsLockedStepsAndErrors()
        {
            // With a null magnitude the table lists factors instead of values, under a "Factor"
            // column.
            var factor = FactoredLoad(null, out var scope);
            AddStep(scope, factor, 2);
            var factorTable = SimulationStepTabularDataQueryLogic.GetTabularDataTable(factor, "Magnitude");
            Assert.Equal(new[] { "Step", "Factor" }, factorTable.Columns.Select(c => c.Name));
            // Factor 2 gives a row with no value, then 0, then 2, without units.
            Assert.Equal("- 0 2", Rows(factorTable, 1));

            var offset = FactoredLoad(new Quantity(2, "mm"), out scope);
            AddStep(scope, offset, 0.5);
            AddStep(scope, offset, 3, locked: true);
            // 0.5 × 2 mm gives 0.001m; the asserts expect the locked second step to repeat the
            // first step's three rows rather than scale to 3 × 2 mm.
            Assert.Equal("- 0m 0.001m - 0m 0.001m", Rows(SimulationStepTabularDataQueryLogic.GetTabularDataTable(offset, "Magnitude"), 1));

            // A magnitude expression with an error gives a null table instead of rows.
            offset.SetProperty("Magnitude", new ExpressionCore(null, hasError: true));
            Assert.Null(SimulationStepTabularDataQueryLogic.GetTabularDataTable(offset, "Magnitude"));
        }
    }
}
