/*
 * Three MonoBehaviours drive StageManager through the test host: FlowManager calls init in Start
 * and update in Update, and two LogStage children record each hook in the static log, including
 * whether their object is already active on enter. The test resets the host and the log, builds
 * the manager with both stages as children, then steps, changes stage and quits, comparing the log
 * after each phase.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// StageManager's flow: init enters the first child stage, changeStage leaves one and enters the
// other with their objects toggled, an unknown name changes nothing, quit reaches the current stage.
[Collection("Host")]
public class StageFlowTests
{
    /// <summary>
    /// Shared by the manager and both stages so one list shows the order of all their hooks; being
    /// static, it is cleared before the test starts.
    /// </summary>
    static readonly List<string> log = new List<string>();

    public class FlowManager : StageManager
    {
        public override string sName { get { return "FlowManager"; } }
        void Start() { init(); }
        void Update() { update(Time.deltaTime); }
        protected override bool _onInit() { log.Add("M:init"); return true; }
        protected override void _onRelease() { }
        protected override void _onUpdate(float deltaTime) { log.Add("M:update"); }
        protected override void _onPause() { }
        protected override void _onResume() { }
        protected override void _onQuit() { log.Add("M:quit"); }
    }
    public abstract class LogStage : StageManager.Stage
    {
        protected override bool _onInit() { log.Add(sName + ":init"); return true; }
        protected override void _onRelease() { }
        /// <summary>
        /// Logging activeSelf shows that the stage object is switched on before _onEnter runs.
        /// </summary>
        protected override void _onEnter() { log.Add(sName + ":enter:" + gameObject.activeSelf); }
        protected override void _onLeave() { log.Add(sName + ":leave"); }
        protected override void _onUpdate(float deltaTime) { log.Add(sName + ":update"); }
        protected override void _onPause() { }
        protected override void _onResume() { }
        protected override void _onQuit() { log.Add(sName + ":quit"); }
    }
    public class FirstStage : LogStage { }
    public class SecondStage : LogStage { }

    [Fact]
    public void ChangeStage_LeavesEntersAndTogglesStageObjects()
    {
        Host.Reset();
        log.Clear();
        FlowManager mgr = null;
        GameObject first = null, second = null;
        Host.LoadScene(() =>
        {
            mgr = new GameObject("Manager").AddComponent<FlowManager>();
            first = new GameObject("First");
            first.transform.SetParent(mgr.transform, false);
            first.AddComponent<FirstStage>();
            second = new GameObject("Second");
            second.transform.SetParent(mgr.transform, false);
            second.AddComponent<SecondStage>();
        });
        Host.Step(0.1f);

        // Init runs on the manager, then on each child in child order, and only the first stage
        // enters; an update reaches the manager and then the current stage alone.
        Assert.Equal(new[] { "M:init", "FirstStage:init", "SecondStage:init", "FirstStage:enter:True", "M:update", "FirstStage:update" }, log);
        Assert.True(first.activeSelf);
        Assert.False(second.activeSelf);

        log.Clear();
        Assert.True(mgr.changeStage("SecondStage"));
        Assert.Equal(new[] { "FirstStage:leave", "SecondStage:enter:True" }, log);
        Assert.False(first.activeSelf);
        Assert.True(second.activeSelf);

        log.Clear();
        Assert.False(mgr.changeStage("NoSuchStage"));
        Assert.Empty(log);
        Assert.True(second.activeSelf);

        Host.Step(0.1f);
        Host.Quit();
        // On quit the current stage quits before the manager, and the stage left earlier gets no
        // quit.
        Assert.Equal(new[] { "M:update", "SecondStage:update", "SecondStage:quit", "M:quit" }, log);
    }
}
