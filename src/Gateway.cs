/*
 * Scene part that sends characters to another scene, found by subtracting GameScene.actIdFlag from
 * the action id: NPCs leave when the action starts, players when it stops. Its sprite is hidden on
 * Start.
 */
using UnityEngine;
using System.IO;

public class Gateway : Part {
    public bool isRight = true;

    public Gateway() {
        m_type = Type.GATEWAY;
        partId = -1;
    }

    private void Start() {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        sr.enabled = false;
    }

    private void Update() {
    }

    public override void onActionStart(Action act, Character user) {
        if (user is Npc) {
            user.leaveScene(GameWorldManager.instance.sceneManager.findScene(act.data.ActionId - GameScene.actIdFlag));
        }
    }

    public override void onActionStop(Action act, Character user) {
        if (user is Player) {
            user.leaveScene(GameWorldManager.instance.sceneManager.findScene(act.data.ActionId - GameScene.actIdFlag));
        }
    }

    /// <summary>
    /// Reads only isRight, so it must stay in step with what _onSave writes.
    /// </summary>
    protected override void _onLoad(BinaryReader reader) {
        isRight = reader.ReadBoolean();
    }

    protected override void _onSave(BinaryWriter writer) {
        writer.Write(isRight);
    }
}
