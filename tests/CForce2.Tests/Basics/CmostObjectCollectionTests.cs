using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Basics
{
    public class TestWell : CmostNamedRootObject
    {
        private double rate;
        private bool open;

        public double Rate
        {
            get { return rate; }
            set { rate = value; notifyPropertyChanged(MethodBase.GetCurrentMethod()); }
        }

        public bool Open
        {
            get { return open; }
            set { open = value; notifyPropertyChanged(() => Open); }
        }
    }

    public class TestPlan : CmostNamedObjectCollection
    {
        public List<TestWell> Wells { get; set; } = new List<TestWell>();
        public List<TestPlan> Groups { get; set; } = new List<TestPlan>();

        public override List<CmostRootObject> GetAllCmostObjects() =>
            Wells.Cast<CmostRootObject>().Concat(Groups).ToList();
    }

    public class CmostObjectCollectionTests
    {
        [Fact]
        public void NamesStayUniqueObjectsAreFoundByGuidAndClonesGetANewGuid()
        {
            var group = new TestPlan { Name = "G1" };
            group.Wells.Add(new TestWell { Name = "w002" });
            var plan = new TestPlan { Name = "Plan" };
            plan.Wells.Add(new TestWell { Name = "W001", Rate = 3 });
            plan.Groups.Add(group);
            plan.AssignNameManager(plan);

            // nested names count and case is ignored
            Assert.Equal(new[] { "W001", "w002", "G1" }, plan.GetExistingNames());
            Assert.Equal("W003", group.GetNextUniqueName("W"));

            TestWell copy = (TestWell)plan.Wells[0].CloneWithNewGuid();
            Assert.NotEqual(plan.Wells[0].Guid, copy.Guid);
            Assert.Equal(("W001", 3.0), (copy.Name, copy.Rate));
            Assert.False(plan.CanImportCmostObject(plan.Wells[0]));
            Assert.True(plan.CanImportCmostObject(copy));
            // only direct members are checked
            Assert.True(plan.CanImportCmostObject(group.Wells[0]));

            TestPlan planCopy = (TestPlan)plan.CloneWithNewGuid();
            Assert.NotEqual(plan.Guid, planCopy.Guid);
            Assert.Equal(plan.GetAllCmostObjectsRecursive().Select(o => o.Guid), planCopy.GetAllCmostObjectsRecursive().Select(o => o.Guid));
            Assert.NotSame(plan.Groups[0].Wells[0], planCopy.Groups[0].Wells[0]);

            var changed = new List<string>();
            copy.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            copy.Name = "W009";
            copy.Rate = 4;
            copy.Open = true;
            copy.Guid = Guid.NewGuid();
            Assert.Equal(new[] { "Name", "Rate", "Open", "Guid" }, changed);
        }
    }
}
