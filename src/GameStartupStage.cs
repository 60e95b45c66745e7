/*
 * A startup stage that shows the continue button only when a save file exists. Its button handlers
 * reset world data, then either build new game data or load the save, and then start the main
 * game. If loading fails, the continue handler falls back to the new-game setup and passes false
 * to startGame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStartupStage : StageManager.Stage
{

    public Image uiContinue;

	protected override bool _onInit ()
	{
		return true;
	}

	protected override void _onRelease ()
	{
	}

	protected override void _onEnter ()
	{
        // The check runs each time the stage is entered, so the button matches whether save.xml is
        // present under the save-data path at that moment.
        string filename = DataPathManager.saveData + "save.xml";
        if (!System.IO.File.Exists(filename))
        {
            uiContinue.gameObject.SetActive(false);
        }
        else
        {
            uiContinue.gameObject.SetActive(true);
        }
    }

	protected override void _onLeave ()
	{
	}

	protected override void _onUpdate (float deltaTime)
	{
	}

	protected override void _onPause ()
	{
	}

	protected override void _onResume ()
	{
	}

	protected override void _onQuit ()
	{
	}

    public void onNewGameClicked()
    {
        // 初始化数据
        GameWorldManager game_world = GameWorldManager.instance;
        // Reset runs before createNewData, which restores world time and the player and NPC stats
        // to their defaults first.
        game_world.resetGameData();
        MainGame main_game = MainGame.instance;
        main_game.createNewData();
        game_world.player.ontimeUpdater.onDayUpdate(1);
        // 进入主游戏
        main_game.startGame(false);
    }

    public void onContinueClicked()
    {
        GameWorldManager game_world = GameWorldManager.instance;
        game_world.resetGameData();
        MainGame main_game = MainGame.instance;
        bool load_success = true;
        // 载入缓存
        if (!main_game.loadGameData())
        {
            //创建新游戏
            game_world.resetGameData();
            main_game.createNewData();
            game_world.player.ontimeUpdater.onDayUpdate(1);
            load_success = false;
        }
        // 进入主游戏
        main_game.startGame(load_success);
    }
}
