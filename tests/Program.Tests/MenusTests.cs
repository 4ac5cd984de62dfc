/*
 * Plays the menus end to end in a separate game process: each test starts from
 * Songs.Shared.NewGame with the tutorials marked seen and, where needed, a Closet, UserRecord or
 * Archivement written into PlayerPrefs through Game.Set before the run. Scripts reach the song
 * select or the title menu through Game.ToMain or Game.ToTitleMenu, then move with arrow keys and
 * Return, dumping the screen where a check is due. Assertions read the dumped lines, sometimes
 * only in a slice after a marker, and the PlayerPrefs values the game wrote, which Game.Save
 * decrypts back into the game's own classes. Several tests end by starting a song so the choice is
 * seen in the Game scene.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>메뉴들: 옵션, 옷장, 장비 카드, 랜덤 레벨, 업적, 상점, 크레딧.</summary>
public class MenusTests
{
    [Fact]
    public void OptionsSetVolumeDisplayGameAndKeysForTheNextGame()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // 음량: 마스터 3 -> 1, 배경음 8 -> 9 / 화면: 윈도우, 165 hz / 게임: 영상 끄기, 기어 중앙
        // 키: 1번 줄 A, 2번 줄 J(3번 줄과 바뀜), 4번 줄은 ESC 로 취소 / 시스템: 데이터 삭제를 묻고 아니오
        string output = game.Run(Game.ToMain + "Escape\nwait 1\nscreen\nRightArrow\nReturn\nwait 0.5\nLeftArrow\nLeftArrow\nDownArrow\nRightArrow\nwait 0.3\nscreen\nEscape\nwait 0.3\n"
            + "DownArrow\nReturn\nwait 0.5\nRightArrow\nDownArrow\nDownArrow\nRightArrow\nwait 0.3\nscreen\nEscape\nwait 0.3\n"
            + "DownArrow\nReturn\nwait 0.5\nLeftArrow\nDownArrow\nRightArrow\nwait 0.3\nscreen\nEscape\nwait 0.3\n"
            + "DownArrow\nReturn\nwait 0.5\nReturn\nwait 0.3\nscreen\nA\nwait 0.5\nscreen\nRightArrow\nReturn\nwait 0.3\nJ\nwait 0.5\nRightArrow\nRightArrow\nReturn\nwait 0.3\nEscape\nwait 0.5\nscreen\nEscape\nwait 0.3\n"
            + "DownArrow\nReturn\nwait 0.5\nReturn\nwait 0.5\nscreen\nRightArrow\nReturn\nwait 0.5\nEscape\nwait 0.3\nEscape\nwait 1.5\n"
            + "UpArrow\nUpArrow\nUpArrow\nwait 1\nReturn\nuntil musicNameText\nwait 4.1\nA\nwait 0.2333\nK\nwait 0.2333\nF\nwait 0.1\nscreen");
        // Each Escape returns from a section to the option menu so the next DownArrow and Return
        // open the following one; the end of the script starts a song and presses A, K and F so
        // that the new keys play it.
        Assert.Contains("Option/Menu/Continue/Selected: ▶", output);
        Assert.Contains("Option/Menu/Sound/Label: Sound", output);
        Assert.Contains("Option/Display/Mode/value: 윈도우", output);
        Assert.Contains("Option/Display/RefreshRate/value: 165 hz", output);
        Assert.Contains("Option/Game/Video/value: 끄기", output);
        Assert.Contains("Option/Game/GearPosition/value: 중앙", output);
        // The key rows are checked as a block: lane 1 A, lane 2 J, and lane 3 F, which it took
        // when J was swapped in.
        Assert.Contains("Option/Key/Key0/keyText: A\nOption/Key/Key0/Label: 1번 줄\nOption/Key/Key1/keyText: J\nOption/Key/Key1/Label: 2번 줄\nOption/Key/Key2/keyText: F", output);
        // Key3 still shows K because its rebind was cancelled with Escape.
        Assert.Contains("Option/Key/Key3/keyText: K", output);
        // 키를 묻는 글은 키를 받거나 ESC 로 취소하면 사라진다.
        Assert.Single(Regex.Matches(output, "popupAnim/Label: 바꿀 키를 누르세요"));
        Assert.Contains("Popup/messageText: <경고>\\n데이터 파일을 삭제할까요?", output);
        // A combo of 3 comes from the A, K and F presses in the game at the end, and the asserted
        // judge text must never appear.
        Assert.Contains("ComboUI/comboText: 3", output);
        Assert.DoesNotContain("JudgeUI/judgeText: 응 아니야", output);
        var prefs = game.Prefs;
        // These are the values the game wrote at exit, so they show each menu change was saved,
        // not only displayed.
        Assert.Equal(1, (int)prefs["VOLUMN_MASTER"]);
        Assert.Equal(9, (int)prefs["VOLUMN_BGM"]);
        Assert.Equal(1, (int)prefs["FULLSCREEN_MODE"]);
        Assert.Equal(4, (int)prefs["REFRESH_RATE"]);
        Assert.Equal(0, (int)prefs["VIDEO_SHOWING"]);
        Assert.Equal(1, (int)prefs["GEAR_POSITION"]);
        // The keys are stored as KeyCode ints under KEY_4_0 to KEY_4_2.
        Assert.Equal(new[] { KeyCode.A, KeyCode.J, KeyCode.F }, new[] { "KEY_4_0", "KEY_4_1", "KEY_4_2" }.Select(k => (KeyCode)(int)prefs[k]));

        // 타이틀: ESC 로 옵션, Timming 은 싱크 조절 룸을 묻는다.
        string title = game.Run(Game.ToTitleMenu + "Escape\nwait 1\nscreen\nDownArrow\nReturn\nwait 1\nscreen\nReturn\nuntil scene: Timming");
        Assert.Contains("Option/Menu/Timming/Label: Timming", title);
        Assert.Contains("Popup/messageText: 싱크 조절 룸으로 입장할까요?", title);
        Assert.Contains("scene: Timming", title);
    }

    [Fact]
    public void ClosetChangesOptionsEquipsOwnedSkinsAndTheGameUsesThem()
    {
        // The saved closet already owns the INE skin and the CLAP hit, so those can be equipped,
        // while CHAP and JINGBURGER stay locked and are refused.
        var closet = new Closet();
        closet.BuyItem(SKIN_MEMBER.INE, false);
        closet.BuyItem(SE_HIT.CLAP, false);
        using var game = Songs.Shared.NewGame().Seen().Set("USER_CLOSET", closet);
        // 모드 플러스, 패턴 미러, 원형 노트, 타격음: 챱(잠김) 거절 뒤 박수, 스킨: 아이네, 징버거(잠김) 거절
        string output = game.Run(Game.ToMain + "LeftControl\nwait 1\nscreen\nRightArrow\nDownArrow\nRightArrow\nDownArrow\nDownArrow\nRightArrow\nDownArrow\nRightArrow\nReturn\nwait 0.3\nscreen\n"
            + "RightArrow\nReturn\nwait 0.3\nDownArrow\nRightArrow\nReturn\nRightArrow\nReturn\nwait 0.5\nscreen\nLeftControl\nwait 1\nscreen\nReturn\nuntil musicNameText\nwait 1\nscreen");
        Assert.Contains("Main/Closet/Mode/optionText: 일반", output);
        // 닫으면 곡 정보가 곧바로 새 모드와 패턴을 보인다.
        string closed = output.Substring(output.LastIndexOf("Main/MainMusicLister"), output.IndexOf("scene: Game") - output.LastIndexOf("Main/MainMusicLister"));
        Assert.Contains("Main/MusicInfo/plusFrame/Label: PLUS", closed);
        Assert.Contains("Main/MusicInfo/mirrorFrame/Label: MIRROR", closed);
        Assert.Contains("Main/Closet/Pattern/optionText: 미러", output);
        Assert.Contains("Main/Closet/Circle/optionText: ON", output);
        // The regexes span lines: the equipped label stays on the owned item while the selection
        // arrow rests on the refused locked one.
        Assert.Contains("Main/Closet/Hit/iconRect/CHAP/lockedPanel: [lock]", output);
        Assert.Matches("Hit/iconRect/SNARE/equipPanel/Label: 장착\n(.*\n)*.*CHAP/selectedPanel/Label: ▶", output);
        Assert.Matches("Skin/iconRect/INE/equipPanel/Label: 장착\n(.*\n)*.*JINGBURGER/selectedPanel/Label: ▶", output);
        // The closet's gear preview follows the browsed JINGBURGER skin, while the game draws the
        // equipped INE judge bar.
        Assert.Contains("Main/Closet/pivotBasement/GearBack_jingburger(Clone)/hpImage", output);
        Assert.Contains("Game/NoteField/gearBackPivot/GearBack_ine(Clone)/judgeBar: [ine_judgebar_c]", output);
        // The saved closet holds every option changed in the script.
        var saved = game.Save<Closet>("USER_CLOSET");
        Assert.True(saved.isPlusMode);
        Assert.Equal(PATTERN.MIRROR, saved.pattern);
        Assert.True(saved.isCircleNote);
        Assert.Equal(SE_HIT.CLAP, saved.hitType);
        Assert.Equal(SKIN_MEMBER.INE, saved.skinType);
    }

    [Fact]
    public void EquipCardsUpToThreeForTheAppliedModes()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // 객관안J, 페리도트그린J, 치즐도구J 를 장착하고 넷째(깨부J)는 거절, Messi 에 적용
        string output = game.Run(Game.ToMain + "Space\nwait 1\nRightArrow\nRightArrow\nRightArrow\nReturn\nRightArrow\nReturn\nRightArrow\nReturn\nRightArrow\nReturn\nwait 0.3\nscreen\n"
            + "LeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nDownArrow\nReturn\nwait 0.3\nSpace\nwait 1\nscreen\nReturn\nuntil musicNameText\nwait 1.5\nscreen");
        // Space opens the equip window, and the fourth Return is refused with this popup.
        Assert.Contains("Persistent/SystemPopup/messageText: 최대 3장까지만 선택할 수 있습니다.", output);
        Assert.Contains("Main/Equip/Slot2/nameText: 치즐도구J", output);
        // Three right steps and three more right-and-Return steps leave the cursor on Card6, the
        // refused fourth pick, which is selected but never gets a selectedObject.
        Assert.Contains("Main/Equip/Card6/Selected: ▶", output);
        Assert.DoesNotContain("Card6/selectedObject", output);
        // DownArrow and Return apply the cards to a mode; the song info then shows EQUIP and the
        // game shows the first card's panel.
        Assert.Contains("Main/MusicInfo/equipFrame/Label: EQUIP", output);
        Assert.Contains("Game/CardActivator/CardPanel0/nameText: 객관안J", output);
        var saved = game.Save<Closet>("USER_CLOSET");
        // The saved cards keep the order they were picked in.
        Assert.Equal(new[] { CARD.TrueEye2, CARD.Bmw2, CARD.Tool2 }, saved.equipCard.Select(c => c.id));
        Assert.True(saved.IsEquipMode(MODE.Messi));
        Assert.False(saved.IsEquipMode(MODE.Angel));
    }

    [Fact]
    public void RandomPlaysASongInTheRangeNotPlayedLately()
    {
        // 목록 맨 앞의 랜덤 곡: 12-16 레벨의 곡(Minsu 16) 둘 가운데 Ine 1 은 최근에 했다.
        var record = new UserRecord();
        // With Ine 1 in playedRandomList, the random pick must skip it, leaving the other song in
        // the 12 to 16 range.
        record.playedRandomList.Add("Ine 1");
        using var game = Songs.Shared.NewGame().Seen().Set("USER_RECORD", record);
        string min = string.Concat(Enumerable.Repeat("RightArrow\n", 12));
        // As in the rule test, the minimum stops at 12 under a maximum of 15, so the extra press
        // shows the popup; then one step raises the maximum to 16.
        string output = game.Run(Game.ToMain + "UpArrow\nUpArrow\nUpArrow\nUpArrow\nwait 1\nLeftShift\nwait 0.5\n" + min + "wait 0.3\nscreen\nDownArrow\nLeftArrow\nRightArrow\nwait 0.3\nscreen\n"
            + "Return\nwait 0.5\nReturn\nuntil musicNameText\nwait 0.5\nscreen");
        Assert.Contains("Main/MusicInfo/titleText: Random", output);
        Assert.Contains("SystemPopup/messageText: 레벨 구간은 3이하로 줄어들 수 없습니다.", output);
        // range is the text after the last RandomLevel label, so only the final state's checkmarks
        // count: levels 12 to 16.
        string range = output.Substring(output.LastIndexOf("RandomLevel/Label"));
        Assert.Equal(Enumerable.Range(12, 5).Select(i => i.ToString()), Regex.Matches(range, "RandomLevel/Level(\\d+)/Checkmark").Select(m => m.Groups[1].Value));
        Assert.Contains("Game/GearEffecter/musicNameText: Jururu Song 1 (Minsu)", output);
        var closet = game.Save<Closet>("USER_CLOSET");
        Assert.Equal((12, 16), (closet.randomLevelMin, closet.randomLevelMax));
        // Starting the random song appends its folder to playedRandomList.
        Assert.Equal("Jururu 1", game.Save<UserRecord>("USER_RECORD").playedRandomList.Last());
    }

    [Fact]
    public void AchievementsListLevelsProgressRewardsAndStones()
    {
        var archive = new Archivement();
        // One FailMother check reaches level 1 with 50 stones and HelpMe completes with 50 more;
        // the archive is saved before the run.
        archive.Init();
        archive.OnCheck(ARCHIVEMENT.FailMother, false);
        archive.OnCheck(ARCHIVEMENT.HelpMe, false);
        using var game = Songs.Shared.NewGame().Seen().Set("USER_ARCHIVEMENT", archive);
        // F9 opens the achievement scene and Escape unloads it; the 100 in rewardText is the 50 +
        // 50 stones held.
        string output = game.Run(Game.ToMain + "F9\nwait 1\nscreen\nEscape\nwait 1");
        Assert.Contains("Archivement/ArchiveManager/rewardText: 100", output);
        // The level-2 row shows 1 of 10, a 10% fill and its reward of 100.
        Assert.Matches("titleText: 실패는 성공의 어머니 <size=80%>Lv.2</size>\n.*descriptionText: 클리어 실패 10회\n.*progressText: 1 / 10\n.*progressFill: \\[progress\\] 10%\n.*rewardText: 100", output);
        Assert.Matches("titleText: 살려주세요! <size=80%>MAX</size>\n.*descriptionText: 갈려나간 사람들 모두 확인하기\n.*completeImage/Label: 완료", output);
        // An unchecked hidden achievement hides its description but still shows its reward of 50.
        Assert.Matches("titleText: 헨타이\n.*descriptionText: 내용을 알 수 없습니다.\n.*rewardText: 50", output);
        Assert.Contains("scene unloaded: Archivement", output);
    }

    [Fact]
    public void ShopSellsForStonesAndTheSkinIsThenEquipped()
    {
        // 이벤트 업적 넷의 보상: 200 + 100 + 200 + 50 = 550
        var archive = new Archivement();
        archive.Init();
        foreach (var id in new[] { ARCHIVEMENT.WhyClear, ARCHIVEMENT.ThankYou, ARCHIVEMENT.Noooo, ARCHIVEMENT.HelpMe }) archive.OnCheck(id, false);
        using var game = Songs.Shared.NewGame().Seen().Set("USER_ARCHIVEMENT", archive);
        // 튜토리얼 두 장, 아이네 스킨(500) 구매, 다시 사려면 거절, 챱(200)은 스톤이 모자람, 그리고 옷장에서 장착
        string output = game.Run(Game.ToMain + "F10\nwait 2\nscreen\nReturn\nwait 0.5\nReturn\nwait 0.5\nDownArrow\nReturn\nwait 0.5\nscreen\nReturn\nwait 0.5\nscreen\n"
            + "Return\nwait 0.5\nscreen\nReturn\nwait 0.5\nRightArrow\nDownArrow\nReturn\nwait 0.5\nscreen\nReturn\nwait 0.5\nEscape\nwait 1\n"
            + "LeftControl\nwait 1\nDownArrow\nDownArrow\nDownArrow\nDownArrow\nDownArrow\nRightArrow\nReturn\nwait 0.5\nscreen\nEscape\nwait 1");
        Assert.Contains("Shop/ShopTutorial/Page0: 상점입니다.", output);
        Assert.Contains("Shop/stoneText: 550", output);
        Assert.Contains("Shop/ShopPopup/messageText: 아이네 스킨을 구매할까요?", output);
        Assert.Contains("Shop/stoneText: 50", output);
        // In the screens after the purchase, exactly two Skin panels must show the sold image.
        Assert.Equal(2, Regex.Matches(output.Substring(output.LastIndexOf("Shop/stoneText: 50")), "Skin/panelRect/ShopPanel\\(Clone\\)/sellImage").Count);
        Assert.Contains("Shop/ShopPopup/messageText: 이미 소지중인 아이템입니다.", output);
        Assert.Contains("Shop/ShopPopup/messageText: 소지금이 부족합니다.", output);
        Assert.Contains("scene unloaded: Shop", output);
        Assert.Contains("Main/Closet/Skin/iconRect/INE/equipPanel/Label: 장착", output);
        // 550 stones less the 500 skin leaves 50, and Tutorial_Shop is set once the tutorial pages
        // were read.
        Assert.Equal(50, game.Save<Archivement>("USER_ARCHIVEMENT").Stone);
        var closet = game.Save<Closet>("USER_CLOSET");
        Assert.True(closet.IsHaveItem(SKIN_MEMBER.INE));
        Assert.Equal(SKIN_MEMBER.INE, closet.skinType);
        Assert.Equal(1, (int)game.Prefs["Tutorial_Shop"]);
    }

    [Fact]
    public void CreditsTalkToEveryMemberAndTheEasterEgg()
    {
        using var game = Songs.Shared.NewGame().Seen();
        // talks presses DownArrow twenty times with 5 s each to step through the members, then
        // once more with dumps after 1 s and after 4 more seconds, so the achievement popup is
        // caught while it shows and after it is gone.
        string talks = string.Concat(Enumerable.Repeat("DownArrow\nwait 5\nscreen\n", 20)) + "DownArrow\nwait 1\nscreen\nwait 4\nscreen\n";
        // 팀원 카드에서 Return 세 번은 그림을 바꾼다. 창을 다시 열면 헨타이의 횟수는 처음부터이고, 한 번에 두 장을 바꾸면 헨타이다.
        string output = game.Run(Game.ToTitleMenu + "DownArrow\nDownArrow\nReturn\nwait 5\nscreen\nReturn\nReturn\nReturn\nwait 0.5\nscreen\n" + talks
            + "Escape\nwait 0.5\nDownArrow\nDownArrow\nReturn\nwait 1\nscreen\nReturn\nReturn\nReturn\nwait 0.5\nDownArrow\nwait 1\nReturn\nReturn\nReturn\nwait 0.5\nEscape\nwait 2");
        // Both messages of the first card and the last member name must appear.
        Assert.Contains("Title/DevelopWindow/textAnim/text: 3개월이 어떻게 지나갔는지 모르겠습니다.", output);
        Assert.Contains("Title/DevelopWindow/textAnim/text: 모두들 열심히 제작했습니다. 재밌게 즐겨주세요.", output);
        Assert.Contains("Title/DevelopWindow/nameText: 팀원22", output);
        // Twenty-two distinct member names must appear across the dumps.
        Assert.Equal(22, Regex.Matches(output, "DevelopWindow/nameText: (팀원\\d+)").Select(m => m.Groups[1].Value).Distinct().Count());
        // Three Returns swap the card picture to developer_egg; in the text after the last member
        // it is developer01 again.
        Assert.Contains("Title/DevelopWindow/Developer01/oneImage: [developer_egg]", output);
        Assert.Contains("Title/DevelopWindow/Developer01/oneImage: [developer01]", output.Substring(output.LastIndexOf("DevelopWindow/nameText: 팀원22")));
        // 모두를 본 업적의 팝업은 애니메이션(2초) 동안만 보인다.
        Assert.Single(Regex.Matches(output, "Persistent/ArchivementPopup/anim/panel/titleText: 살려주세요!"));
        Assert.Single(Regex.Matches(output, "ArchivementPopup/anim/panel/descriptionText"));
        // The single-digit lines must come as 1, 1, 2, in step with the count starting over when
        // the window is reopened.
        Assert.Equal(new[] { "1", "1", "2" }, Regex.Matches(output, "^\\d$", RegexOptions.Multiline).Select(m => m.Value));
        var archive = JObject.Parse(CryptManager.Decrypt((string)game.Prefs["USER_ARCHIVEMENT"]));
        // 100 stones = 50 from HelpMe, for seeing every member, + 50 from Hentai, which is stored
        // at level 1.
        Assert.Equal(100, (int)archive["stone"]);
        Assert.Equal(1, (int)archive["save"].First(a => (int)a["id"] == (int)ARCHIVEMENT.Hentai)["currentLevel"]);
    }
}
