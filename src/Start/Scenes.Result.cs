/*
 * Builds the result screen under one root object. The ResultManager on the root is the hub. Each
 * part (the music info, nine score boxes, the rank and the comment) is created, wired inside
 * itself and then handed to the manager with Set. Within a part, Get and Move run after Add has
 * created that part's component. The last two lines label the manager's own Tab and Enter panels.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>결과: 곡 정보, 점수 아홉 칸(콤보, 판정들, 정확도, 점수), 랭크, 한마디.</summary>
    private static void Result()
    {
        var root = Obj("Result");
        root.AddComponent<UnityEngine.Video.VideoPlayer>();
        root.AddComponent<AudioSource>().clip = SharedAssets.Clip("Result", 8f);
        var manager = root.AddComponent<ResultManager>();
        Set(manager, "talkerPrefab", SharedAssets.talker);

        var info = Add<ResultMusicInfo>("MusicInfo", root.transform);
        var panel = Get<GameObject>(info, "panel").transform;
        Move(info, "titleText", panel);
        Move(info, "artistText", panel);
        Set(info, "modePanels", ModePanels(panel));
        Set(manager, "resultMusicInfo", info);

        // Each label gives one ResultScore named with its spaces removed, so "MAX COMBO" becomes
        // MAXCOMBO. The array keeps this list's order, with max combo first and score last.
        Set(manager, "scores", new[] { "MAX COMBO", "HIT", "PERFECT", "GREAT", "GOOD", "BAD", "MISS", "RATE", "SCORE" }.Select(name =>
        {
            var score = Add<ResultScore>(name.Replace(" ", string.Empty), root.transform);
            var box = Get<GameObject>(score, "panel").transform;
            Label(box, name);
            Move(score, "scoreText", box);
            Label(Get<GameObject>(score, "newText").transform, "NEW");
            return score;
        }).ToArray());

        var rank = Add<ResultRank>("Rank", root.transform);
        var appear = Own<Animation>(rank, "anim");
        appear.playAutomatically = false;
        Clip(appear, "Rank_Appear", 0.5f, "OnEndAppear");
        Clip(appear, "Rank_Loop", 1f).loop = true;
        // RankImage is a non-public nested type, so the six-element array is built by reflection
        // and every element starts at its default. If GetNestedType finds no such type it returns
        // null, and Array.CreateInstance then throws.
        Set(rank, "rankImages", Array.CreateInstance(typeof(ResultRank).GetNestedType("RankImage", BindingFlags.NonPublic), 6));
        Set(manager, "rank", rank);

        var commant = Add<ResultCommant>("Commant", root.transform);
        var talk = Own<Animation>(commant, "anim");
        talk.playAutomatically = false;
        Clip(talk, "Commant", 0.5f, "PlayCommant");
        Set(commant, "angelSprites", Enumerable.Range(0, 3).Select(i => SharedAssets.Sprite("angel" + i)).ToArray());
        Set(commant, "textAnim", Add<TextAnimation>("TextAnimation", Get<GameObject>(commant, "panel").transform));
        Set(manager, "commant", commant);

        Label(Get<GameObject>(manager, "urlPanel").transform, "Tab : 원본 영상");
        Label(Get<GameObject>(manager, "submitPanel").transform, "Enter : 곡 선택으로");
    }
}
