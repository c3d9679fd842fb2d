/*
 * Tests the AHU model with xUnit: reading a project XML that names a caller's derived type,
 * property lookups and the airflow tolerance, and filtering connections by system. It also tests
 * the choice between updating a placed unit in place and replacing it. Through TestAhuApplication
 * it checks the statistics queued by installs and the pairing of units. Unit builds an unplaced
 * unit, and Placed installs one to give it a drawing id; the drawing is static, so placed units
 * stay in it between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Xunit;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Plugins.Tests
{
    public class AhuTests
    {
        /// <summary>
        /// The unit carries xsi:type ProductAhu, so it deserializes only when that type is among
        /// the known types; its child has no xsi:type and stays a plain PluginAhu. SA1's "Duct"
        /// differs in case, and SA2 is a plug.
        /// </summary>
        private const string ProjectXml = @"<AhuProject xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Ahus>
    <PluginAhu xsi:type=""ProductAhu"">
      <ProductCode>AHU-40</ProductCode>
      <Name>AHU 1</Name>
      <Properties>
        <Property Name=""AirFlowSupply_ls"" Value=""500"" />
        <Property Name=""AirFlowOutdoor_ls"" Value=""500.8"" />
      </Properties>
      <Connections>
        <AhuConnection><Name>SA1</Name><SystemType>supply</SystemType><ConnectionType>Duct</ConnectionType><Qv_ls>300</Qv_ls></AhuConnection>
        <AhuConnection><Name>SA2</Name><SystemType>supply</SystemType><ConnectionType>duct</ConnectionType><Qv_ls>200</Qv_ls><Plug>true</Plug></AhuConnection>
        <AhuConnection><Name>OA1</Name><SystemType>outdoor</SystemType><ConnectionType>duct</ConnectionType><Qv_ls>500.8</Qv_ls></AhuConnection>
        <AhuConnection><Name>EA1</Name><SystemType>extract</SystemType><ConnectionType>grille</ConnectionType></AhuConnection>
      </Connections>
      <Childs>
        <PluginAhu><ProductCode>FILTER-F7</ProductCode></PluginAhu>
      </Childs>
    </PluginAhu>
  </Ahus>
</AhuProject>";

        private static readonly CustomerData Customer = new CustomerData { Customer = "Maker", ApplicationName = "TestAhu" };

        /// <summary>
        /// Each connection is named after code and system type, so Unit("AHU-40", "supply") has
        /// "AHU-40-supply"; Id is null and UpdateAction is Insert, the enum's first value.
        /// </summary>
        private static PluginAhu Unit(string code, params string[] systemTypes)
        {
            var ahu = new PluginAhu { ProductCode = code };
            ahu.Connections.AddRange(systemTypes.Select(t => new AhuConnection { SystemType = t, Name = code + "-" + t }));
            return ahu;
        }

        /// <summary>
        /// Installing with the default Insert action gives the unit a new id from the drawing.
        /// </summary>
        private static PluginAhu Placed(string code, params string[] systemTypes)
        {
            var ahu = Unit(code, systemTypes);
            Assert.True(ahu.Install());
            return ahu;
        }

        [Fact]
        public void ConvertXmlToProjectReadsAProjectFileWithTheCallersTypes()
        {
            // A real file, so the xml text is null and the project is read from the path.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, ProjectXml);

            var project = AhuProject.ConvertXmlToProject(file, null, new List<Type> { typeof(ProductAhu) }, Customer);
            File.Delete(file);

            var ahu = Assert.IsType<ProductAhu>(Assert.Single(project.Ahus));
            Assert.Equal(new[] { "AHU 1", "AHU-40" }, new[] { ahu.Name, ahu.ProductCode });
            // The value is parsed with the invariant culture, so "500.8" reads the same on any
            // machine.
            Assert.Equal(500.8, ahu.Properties.GetPropertyValue<double>("AirFlowOutdoor_ls"));
            Assert.Equal(4, ahu.Connections.Count);
            Assert.True(ahu.Connections[1].IsPlug());
            Assert.Equal("FILTER-F7", Assert.Single(ahu.Childs).ProductCode);
            Assert.Same(Customer, ahu.CustomerData);
            Assert.Same(Customer, ahu.Childs[0].CustomerData);
            // Once the file is deleted the call gives null, as it does for an empty path.
            Assert.Null(AhuProject.ConvertXmlToProject(file, null, null, Customer));
            Assert.Null(AhuProject.ConvertXmlToProject(string.Empty, null, null, Customer));
        }

        [Fact]
        public void AirflowsAreComparedWithinTheToleranceAndPlugsLeftOutOfTheBreakdown()
        {
            var ahu = AhuProject.ConvertXmlToProject(null, ProjectXml, new List<Type> { typeof(ProductAhu) }, Customer).Ahus[0];
            var supply = ahu.Properties.GetPropertyValue<double>("AirFlowSupply_ls");

            // 500 and 500.8 differ by 0.8, within the tolerance of 1; 500 and 501.5 differ by 1.5,
            // outside it.
            Assert.True(supply.IsApproximatelyEqualTo(ahu.Properties.GetPropertyValue<double>("AirFlowOutdoor_ls"), 1));
            Assert.False(supply.IsApproximatelyEqualTo(501.5, 1));
            Assert.Equal(0, ahu.Properties.GetPropertyValue<double>("AirFlowExhaust_ls"));
            // The breakdown that ValidateAhu lists: duct connections that are not plugs.
            Assert.Equal(new[] { "SA1", "OA1" }, ahu.GetSupplyAndOutdoorConnections().Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()).Select(c => c.Name));
            // Only the system type filters here, so the grille connection EA1 is listed.
            Assert.Equal(new[] { "EA1" }, ahu.GetExhaustAndExtractConnections().Select(c => c.Name));
        }

        [Fact]
        public void CompareAndCopyConnectionSystemsDecideBetweenUpdateAndReplace()
        {
            var placed = Unit("AHU-40", "supply", "extract");
            var sameProduct = Unit("AHU-40", "supply", "extract");
            var otherProduct = Unit("AHU-60", "extract", "supply");

            Assert.True(sameProduct.Compare(placed));
            Assert.False(otherProduct.Compare(placed));
            Assert.True(sameProduct.CopyConnectionSystems(placed));
            Assert.Equal(new[] { "AHU-40-supply", "AHU-40-extract" }, sameProduct.Connections.Select(c => c.Name));
            // Equal counts, but index 0 is extract against supply, so nothing is copied; the next
            // unit fails on the count, 1 against 2.
            Assert.False(otherProduct.CopyConnectionSystems(placed));
            Assert.False(Unit("AHU-60", "supply").CopyConnectionSystems(placed));
            Assert.Equal("AHU-60-extract", otherProduct.Connections[0].Name);
        }

        [Fact]
        public void PreReplaceSetsTheNewUnitUpToTakeThePlacedUnitsPlace()
        {
            var placed = Placed("AHU-40", "supply");
            var oldId = placed.Id;
            var newAhu = Unit("AHU-60", "supply");
            // UpdateStaticData leaves the action Update; PreReplace after it sets Replace, which
            // is what Install then carries out, removing the old id and inserting under a new one.
            newAhu.UpdateStaticData(placed);
            placed.PreReplace(newAhu);

            Assert.True(newAhu.Install());
            Assert.NotEqual(oldId, newAhu.Id);
            // The old id is no longer held, so removing it fails.
            Assert.False(new PluginAhu { Id = oldId, UpdateAction = UpdateActions.Remove }.Install());
            newAhu.UpdateAction = UpdateActions.Remove;
            // The new id is held, and removing it also takes the unit back out of the shared
            // drawing.
            Assert.True(newAhu.Install());
        }

        [Fact]
        public void InPlaceUpdateKeepsThePlaceAndTakesTheNewSelectionAndComponents()
        {
            var placed = Placed("AHU-40", "supply");
            placed.RelatedAhuId = "pair";
            placed.Childs.AddRange(new[] { new PluginAhu { ProductCode = "FAN" }, new PluginAhu { ProductCode = "FILTER" } });
            var newAhu = Unit("AHU-40", "supply");
            newAhu.Properties.Add(new Property { Name = "AirFlowSupply_ls", Value = "600" });
            newAhu.Childs.AddRange(new[] { new PluginAhu { ProductCode = "FILTER" }, new PluginAhu { ProductCode = "HEATER" } });

            // The order of CommandUpdateAhuPost when Compare passes.
            placed.Childs.Concat(newAhu.Childs).ToList().ForEach(child => { child.UpdateAction = UpdateActions.Update; });
            // newAhu takes the placed unit's id and related id, with action Update.
            newAhu.UpdateStaticData(placed);
            placed.UpdateData(newAhu);
            // FAN is only on the placed unit and becomes Remove; FILTER is on both and keeps
            // Update; HEATER is only on the new one and is appended as Insert.
            placed.AutoUpdateComponents(newAhu);

            Assert.Equal(new[] { placed.Id, "pair" }, new[] { newAhu.Id, newAhu.RelatedAhuId });
            Assert.Equal(600, placed.Properties.GetPropertyValue<double>("AirFlowSupply_ls"));
            Assert.Equal(new[] { UpdateActions.Remove, UpdateActions.Update, UpdateActions.Insert }, placed.Childs.Select(c => c.UpdateAction).ToArray());
            // The action is Update and the placed unit's id is held, so the drawing takes it.
            Assert.True(newAhu.Install());
        }

        [Fact]
        public void InstallProductRecordsStatisticsByTheUnitsActionOnlyWhenInstalled()
        {
            var app = new TestAhuApplication();
            var placed = Unit("AHU-40");
            Assert.True(app.InstallProduct(placed));
            var newAhu = Unit("AHU-60");
            placed.PreReplace(newAhu);
            Assert.True(app.InstallProduct(newAhu));
            // The drawing holds no such id, so the update fails, and the single-item asserts below
            // check that no record was queued for it.
            Assert.False(app.InstallProduct(new PluginAhu { ProductCode = "AHU-80", Id = "not placed", UpdateAction = UpdateActions.Update }));

            var insert = Assert.Single(app.DBPluginStats.InsertQueue);
            Assert.Equal("AHU-40", insert.ProductCode);
            var replace = Assert.Single(app.DBPluginStats.UpdateQueue);
            Assert.Equal(Action.ActionReplace, replace.Action);
            Assert.Equal("AHU-60", replace.VariantCode);
        }

        [Fact]
        public void FindPairBySystemTypeAndCreateAhuProject()
        {
            var app = new TestAhuApplication();
            var newSupply = Unit("S", "outdoor", "supply");
            var newExtract = Unit("E", "extract", "exhaust");
            var units = new List<PluginAhu> { newSupply, newExtract };

            // The pair is found by system types in either order; a unit with no matching system
            // type gives null.
            Assert.Same(newSupply, app.FindPair(Unit("S0", "supply", "outdoor"), units));
            Assert.Same(newExtract, app.FindPair(Unit("E0", "exhaust"), units));
            Assert.Null(app.FindPair(Unit("X0", "other"), units));

            // The new project holds one unit carrying the application's customer data.
            var project = app.NewProject();
            Assert.Same(app.CustomerData, Assert.Single(project.Ahus).CustomerData);
        }
    }
}
