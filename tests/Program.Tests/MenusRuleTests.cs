/*
 * Checks menu rules by calling Closet, EquipManager, MainRandomButton, Archivement and the shop
 * data classes directly in the test process, without a script or child process. Tests that need
 * scene objects reset the engine, build the objects with Scenes.Add, set their private fields
 * through Scenes.Set, and put a new Closet, plus a ResourceBundle when cards are used, into the
 * BundlePackage statics those components read. Popups are checked through the SystemPopup's
 * messageText. Like EditorRuleTests it sits in the "engine" collection, so no two tests use the
 * shared statics at once.
 */
using Lordetra.Shop;
using UnityEngine;
using Xunit;

/// <summary>메뉴들이 기대는 규칙: 옷장의 옵션과 소유, 장비 카드 세 장, 랜덤 레벨 범위, 업적의 레벨과 스톤, 상점의 값 확인.</summary>
[Collection("engine")]
public class MenusRuleTests
{
    [Fact]
    public void ClosetOptionsStopAtTheirEndsAndOnlyOwnedItemsAreEquipped()
    {
        var closet = new Closet();
        // ChangeOption returns false when the option cannot move further: MODE starts at one end,
        // two steps the other way succeed, and a third fails.
        Assert.False(closet.ChangeOption(CLOSET_OPTION.MODE, true));
        Assert.True(closet.ChangeOption(CLOSET_OPTION.MODE, false));
        Assert.True(closet.ChangeOption(CLOSET_OPTION.MODE, false));
        Assert.False(closet.ChangeOption(CLOSET_OPTION.MODE, false));
        // At the end reached, the content is 오토 and the out flags come back left true, right
        // false.
        Assert.Equal("오토", closet.GetClosetContent(CLOSET_OPTION.MODE, out bool left, out bool right));
        Assert.True(left && !right);
        // RATE moves one step from its start and then stops.
        Assert.True(closet.ChangeOption(CLOSET_OPTION.RATE, true));
        Assert.False(closet.ChangeOption(CLOSET_OPTION.RATE, true));

        // 처음 가진 것은 스네어와 기본 스킨뿐이다.
        Assert.True(closet.IsHaveItem(SE_HIT.SNARE) && closet.IsHaveItem(SKIN_MEMBER.DEFAULT));
        // Forcing an unowned skin leaves skinType at DEFAULT.
        closet.ChangeSkinForce(SKIN_MEMBER.INE);
        Assert.Equal(SKIN_MEMBER.DEFAULT, closet.skinType);
        // Ten steps over the hit sounds end on KEYBOARD, which is not owned, so IsHaveCurrentHit
        // is false while it is only being browsed.
        for (int i = 0; i < 10; i++) closet.ChangeSkin(CLOSET_OPTION.HIT, false);
        Assert.Equal(SE_HIT.KEYBOARD, closet.hitType);
        Assert.False(closet.IsHaveCurrentHit());

        // 둘러본 것은 닫을 때 장착한 것으로 돌아간다.
        closet.OnClose();
        Assert.Equal(SE_HIT.SNARE, closet.hitType);
        // After buying INE, one step selects it; EquipSkin succeeds once, and a second call on the
        // same skin returns false.
        closet.BuyItem(SKIN_MEMBER.INE, false);
        closet.ChangeSkin(CLOSET_OPTION.SKIN, false);
        Assert.True(closet.IsHaveCurrentSkin() && closet.EquipSkin(CLOSET_OPTION.SKIN));
        Assert.False(closet.EquipSkin(CLOSET_OPTION.SKIN));
        // Moving away from the equipped skin and closing keeps INE as the equipped one.
        closet.ChangeSkin(CLOSET_OPTION.SKIN, false);
        closet.OnClose();
        Assert.Equal(SKIN_MEMBER.INE, closet.skinType);
    }

    [Fact]
    public void AFourthCardIsRefusedUntilOneIsTakenOff()
    {
        Engine.Reset();
        var resource = ScriptableObject.CreateInstance<ResourceBundle>();
        // An empty cardSprites array is set before Init so the bundle initialises without card
        // art.
        Scenes.Set(resource, "cardSprites", new Sprite[0]);
        resource.Init();
        BundlePackage.resourceBundle = resource;
        BundlePackage.closet = new Closet();
        var popup = Scenes.Add<SystemPopup>("SystemPopup");
        var equip = Scenes.Add<EquipManager>("Equip", null, false);

        // Cards 0 to 3 are equipped in turn; the fourth is refused with the popup, so the first
        // three stay.
        for (int i = 0; i < 4; i++) equip.OnEquipCard(i);
        Assert.Equal(new[] { CARD.Noobpro2, CARD.Snail2, CARD.Tree2 }, BundlePackage.closet.equipCard.ConvertAll(c => c.id));
        Assert.Equal("최대 3장까지만 선택할 수 있습니다.", Scenes.Get<TMPro.TMP_Text>(popup, "messageText").text);
        // Calling OnEquipCard(1) again takes that card off, which frees a slot for card 3,
        // appended at the end.
        equip.OnEquipCard(1);
        equip.OnEquipCard(3);
        Assert.Equal(new[] { CARD.Noobpro2, CARD.Tree2, CARD.TrueEye2 }, BundlePackage.closet.equipCard.ConvertAll(c => c.id));

        // 카드는 적용한 모드에서만 쓰인다.
        equip.OnSubmitMode((int)MODE.Angel);
        Assert.True(BundlePackage.closet.IsEquipMode(MODE.Angel));
        Assert.False(BundlePackage.closet.IsEquipMode(MODE.Messi));
    }

    [Fact]
    public void RandomRangeKeepsAtLeastFourLevelsWithinOneToTwenty()
    {
        Engine.Reset();
        BundlePackage.closet = new Closet();
        Scenes.Add<AudioManager>("AudioManager");
        var popup = Scenes.Add<SystemPopup>("SystemPopup");
        var window = Scenes.Add<MainRandomLevel>("RandomLevel");
        var min = Scenes.Add<MainRandomButton>("Min", window.transform);
        var max = Scenes.Add<MainRandomButton>("Max", window.transform);
        // Max gets the second value of the enum behind min's type field, which makes it the
        // upper-bound button.
        Scenes.Set(max, "type", Scenes.Get<object>(min, "type").GetType().GetEnumValues().GetValue(1));
        var closet = BundlePackage.closet;

        // LeftArrow at the lower bound 1 leaves the minimum at 1.
        min.OnArrow(KeyCode.LeftArrow);
        Assert.Equal(1, closet.randomLevelMin);
        // Twenty right steps raise the minimum only to 12, since the maximum is 15 and the range
        // must keep four levels (12 to 15); the refused steps show the popup.
        for (int i = 0; i < 20; i++) min.OnArrow(KeyCode.RightArrow);
        Assert.Equal((12, 15), (closet.randomLevelMin, closet.randomLevelMax));
        Assert.Equal("레벨 구간은 3이하로 줄어들 수 없습니다.", Scenes.Get<TMPro.TMP_Text>(popup, "messageText").text);
        // The maximum cannot drop to 14 either, as that would leave three levels.
        max.OnArrow(KeyCode.LeftArrow);
        Assert.Equal(15, closet.randomLevelMax);
        // Ten right steps stop the maximum at 20.
        for (int i = 0; i < 10; i++) max.OnArrow(KeyCode.RightArrow);
        Assert.Equal(20, closet.randomLevelMax);
    }

    [Fact]
    public void AchievementsLevelUpByConditionAndPayStonesOnce()
    {
        var archive = new Archivement();
        archive.Init();
        // The test reads fail's fields after later OnCheck calls, relying on it being the object
        // the archive updates.
        var fail = System.Array.Find(archive.GetArchiveDatas(), a => a.id == ARCHIVEMENT.FailMother);

        // The first failure already pays the level-1 reward, 50 stones, and the description turns
        // to the next goal of 10.
        archive.OnCheck(ARCHIVEMENT.FailMother, false);
        Assert.Equal((1, 50), (fail.currentLevel, archive.Stone));
        Assert.Equal("클리어 실패 10회", fail.Description);
        // Thirty failures in all complete it at 350 stones, so the later levels paid 300 between
        // them.
        for (int i = 0; i < 29; i++) archive.OnCheck(ARCHIVEMENT.FailMother, false);
        Assert.True(fail.isComplete);
        Assert.Equal(350, archive.Stone);
        Assert.Equal("실패는 성공의 어머니 <size=80%>MAX</size>", fail.Title);
        // A check after completion adds nothing.
        archive.OnCheck(ARCHIVEMENT.FailMother, false);
        Assert.Equal(350, archive.Stone);

        // 숨은 업적은 한 번에 끝난다.
        archive.OnCheck(ARCHIVEMENT.Hentai, false);
        Assert.Equal(400, archive.Stone);
        // UseStone refuses more than the balance and can spend exactly all of it.
        Assert.False(archive.UseStone(401));
        Assert.True(archive.UseStone(400));
        Assert.Equal(0, archive.Stone);
    }

    [Fact]
    public void ShopChecksOwnershipBeforePriceAndBuyingSpendsStones()
    {
        var closet = new Closet();
        var archive = new Archivement();
        archive.Init();
        // WhyClear gives 200, short of the 300 price; ThankYou later adds 100, exactly enough, so
        // buying leaves 0.
        archive.OnCheck(ARCHIVEMENT.WhyClear, false);
        var skin = new ShopDataGear { id = SKIN_MEMBER.INE, name = "아이네 스킨", price = 300 };
        var hit = new ShopDataHit { id = SE_HIT.SNARE, name = "스네어", price = 0 };

        // SNARE is owned from the start, so TryBuy reports HaveItem even at price 0.
        Assert.Equal(SHOP_SESULT.HaveItem, hit.TryBuy(closet, archive));
        Assert.Equal(SHOP_SESULT.NotEnoutgh, skin.TryBuy(closet, archive));
        archive.OnCheck(ARCHIVEMENT.ThankYou, false);
        Assert.Equal(SHOP_SESULT.Success, skin.TryBuy(closet, archive));
        // Stones reach 0 and the skin is owned only after BuyItem.
        skin.BuyItem(closet, archive);
        Assert.Equal(0, archive.Stone);
        Assert.True(closet.IsHaveItem(SKIN_MEMBER.INE));
        Assert.Equal(SHOP_SESULT.HaveItem, skin.TryBuy(closet, archive));
    }
}
