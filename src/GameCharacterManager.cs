using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 角色管理. Sits on its own child object of the world (not the world's object: setActive turns this
/// object on and off); the NPCs are Npc objects under it. The player is the world's "Player" child.
/// An NPC is shown (its object active) only while it is in the scene on screen: the NPCs of a newly
/// opened scene take their scheduled places, an NPC that leaves through a gateway is hidden, and a
/// hidden one whose schedule brings it into the scene on screen comes in by the gateway.
/// </summary>
public class GameCharacterManager : MonoBehaviour
{
    private GameWorldManager m_world;
    private Player m_player;
    private List<Npc> m_npcList = new List<Npc>();
    private Dictionary<int, Npc> m_npcDict = new Dictionary<int, Npc>();

    public List<Npc> npcList { get { return m_npcList; } }
    public Dictionary<int, Npc> npcDict { get { return m_npcDict; } }

    public void init(GameWorldManager world, Player player)
    {
        m_world = world;
        m_player = player;
        m_player.init();
        _registerTimeEvent(m_player);
        foreach (Npc npc in GetComponentsInChildren<Npc>(true))
        {
            npc.init();
            _registerTimeEvent(npc);
            npc.registerLeaveSceneEvent(_onNpcLeaveScene);
            m_npcList.Add(npc);
            m_npcDict[npc.cId] = npc;
        }
    }

    // 场景人物的显示
    public void setActive(bool active)
    {
        gameObject.SetActive(active);
        m_player.gameObject.SetActive(active);
    }

    public void update(float deltaTime)
    {
        m_player.update(deltaTime);
        GameScene scene = m_world.sceneManager.currentScene;
        foreach (Npc npc in m_npcList)
        {
            if (npc.gameObject.activeSelf)
            {
                npc.update(deltaTime);
            }
            else if (scene != null && npc.locatedScene == scene)
            {
                // 按日程进入当前场景
                npc.gameObject.SetActive(true);
                npc.enterScene(scene);
            }
        }
    }

    public void onGameTimeUpdate(float gameDeltaTime)
    {
        m_player.onGameTimeUpdate(gameDeltaTime);
        foreach (Npc npc in m_npcList)
        {
            if (npc.gameObject.activeSelf)
            {
                npc.onGameTimeUpdate(gameDeltaTime);
            }
        }
    }

    public void onGameSceneChanged(GameScene scene)
    {
        m_player.onSceneChanged(scene);
        foreach (Npc npc in m_npcList)
        {
            if (npc.locatedScene == scene)
            {
                npc.gameObject.SetActive(true);
                npc.onSceneChanged(scene);
            }
            else
            {
                npc.gameObject.SetActive(false);
            }
        }
    }

    private void _registerTimeEvent(Character character)
    {
        GameWorldManager.WorldData data = m_world.worldData;
        data.registerMinuteChangedEvent(character.onMinuteChanged);
        data.registerHourChangedEvent(character.onHourChanged);
        data.registerDayChangedEvent(character.onDayChanged);
        data.registerSeasonChangedEvent(character.onSeasonChanged);
        data.registerYearChangedEvent(character.onYearChanged);
    }

    // 从传送门离开当前场景
    private void _onNpcLeaveScene(Character character, GameScene targetScene)
    {
        character.gameObject.SetActive(false);
    }
}
