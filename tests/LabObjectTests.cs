/*
 * Exercises the scene entity manager and lab loader from the DI container: loading a lab file
 * notifies every kind of listener per element and creates named objects, each creation path
 * registers its object by guid, and destruction removes objects by guid.
 */
using System;
using System.Collections.Generic;
using Autofac;
using LitJson;
using NDVLab.LabFramework;
using UnityEngine;
using Xunit;

namespace SRVLAdapterVLab.Tests
{
    public class LabObjectTests
    {
        readonly IVLabSceneEntityMgr entities = DependencyInjection.Container.Resolve<IVLabSceneEntityMgr>();

        [Fact]
        public void LoadLabByPathHandsEachElementToListenersAndAgents()
        {
            string lab = LabFiles.Write("lab.json", "[{\"guid\":\"lab-a\",\"type\":1,\"resId\":\"Bench\",\"data\":{\"n\":1}},"
                + "{\"guid\":\"lab-b\",\"type\":2,\"resId\":\"Beaker\",\"data\":{\"n\":2}}]");
            ILabLoader loader = DependencyInjection.Container.Resolve<ILabLoader>();
            List<string> created = new List<string>();
            List<string> answered = new List<string>();
            int finished = 0;
            // Answers only for lab-b; null for lab-a keeps that element's own data, so created
            // shows {"n":1} for lab-a and the replaced {"n":20} for lab-b.
            loader.AddListnerOnGetElementJsonDataByID(guid => guid == "lab-b" ? "{\"n\":20}" : null);
            loader.AddListnerOnLabElementCreated((guid, resId, data) => created.Add(guid + " " + resId + " " + data));
            // The four-argument overload has its own listener list; both lists are called for each
            // element, in file order.
            loader.AddListnerOnLabElementCreated((guid, resId, data, answer) => answered.Add(guid));
            loader.AddListnerOnFinishLoadElement(() => finished++);

            loader.LoadLabByPath(lab);

            Assert.Equal(new[] { "lab-a Bench {\"n\":1}", "lab-b Beaker {\"n\":20}" }, created);
            Assert.Equal(new[] { "lab-a", "lab-b" }, answered);
            // The finish listener fires once per file, not once per element.
            Assert.Equal(1, finished);
            Assert.Equal("Bench", entities.GetByGuid("lab-a").name);
            Assert.Equal("Beaker", entities.GetByGuid("lab-b").name);
        }

        [Fact]
        public void CreateLinksEachObjectToItsAgent()
        {
            GameObject byLabGuid = entities.CreateByLabGuid("c-1", "Bench", 1, new JsonData());
            entities.CreateByAgentType("c-2", "Door", 2, null);
            string enumGuid = null, enumData = null;
            GameObject byEnumType = entities.CreateByEnumType("c-3", 3, (guid, data) => { enumGuid = guid; enumData = data; });
            string slaveGuid = null, slaveConf = null;
            // The master c-1 was created above, so the slave gets a fresh guid known only through
            // the callback.
            GameObject slave = entities.CreateSlaveObject("c-1", 4, "conf", (guid, go, conf) => { slaveGuid = guid; slaveConf = conf; });
            bool orphanCalled = false;
            // With no master under this guid, null comes back and the callback is skipped.
            GameObject orphan = entities.CreateSlaveObject("no-master", 4, "conf", (guid, go, conf) => orphanCalled = true);

            Assert.Same(byLabGuid, entities.GetByGuid("c-1"));
            Assert.Equal("Door", entities.GetByGuid("c-2").name);
            Assert.Same(byEnumType, entities.GetByGuid("c-3"));
            Assert.Equal("c-3", enumGuid);
            Assert.Equal(3, (int)JsonMapper.ToObject(enumData)["type"]);
            Assert.Same(slave, entities.GetByGuid(slaveGuid));
            Assert.Equal("conf", slaveConf);
            Assert.Null(orphan);
            Assert.False(orphanCalled);
            Assert.Null(entities.GetByGuid("unknown"));
        }

        [Fact]
        public void DestroyRemovesAgentsAndObjects()
        {
            GameObject first = entities.CreateByAgentType("d-1", "A", 1, null);
            entities.CreateByAgentType("d-2", "B", 1, null);

            // Null and empty id arrays both destroy nothing and give an empty result.
            Assert.Empty(entities.DestroryLabObject(null));
            Assert.Empty(entities.DestroryLabObject(new string[0]));
            Assert.Equal(new[] { "d-1" }, entities.DestroryLabObject(new[] { "d-1" }));
            Assert.Null(entities.GetByGuid("d-1"));
            // Uses == on purpose: the destroyed object is still referenced but compares equal to
            // null.
            Assert.True(first == null);
            // Contains rather than Equal, since objects left by other tests may be destroyed here
            // too.
            Assert.Contains("d-2", entities.DestroryAllLabObject());
            Assert.Null(entities.GetByGuid("d-2"));
        }
    }
}
