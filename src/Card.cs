/*
 * Describes one card and its per-level values. Level runs from 1 to maxLevel, which equals the
 * number of values, and Value reads the entry for the current level.
 */
using System;
using UnityEngine;

[Serializable]
public class Card
{
	public string name;
	public string context;

	public int[] values;

	public CARD id;
	public CARD_TYPE type;

	public int level;
	public int maxLevel;

	public bool isPassive;
	public float weight;

	public Sprite sprite;

	public bool isMaxLevel => level >= maxLevel;
	public bool isLevelCard => maxLevel > 1;

	/// <summary>
	/// Level 1 reads values[0]; with three values, level 3 reads values[2].
	/// </summary>
	public int Value => values[level - 1];

	public Card(CARD id, CARD_TYPE type, Sprite sprite, bool isPassive, float weight, string name, string context, params int[] values)
	{
		this.id = id;
		this.type = type;
		this.sprite = sprite;

		this.isPassive = isPassive;
		this.weight = weight;

		this.name = name;
		this.context = context;

		this.values = values;

		level = 1;
		maxLevel = values.Length;
	}

	/// <summary>
	/// The copy starts at level 1 with the current type and shares the same values array.
	/// </summary>
	public Card GetCopy() => new Card(id, type, sprite, isPassive, weight, name, context, values);

	public bool LevelUp()
    {
        if (level < maxLevel)
        {
			level = Mathf.Clamp(level + 1, 0, maxLevel);

            // Passive cards also move to the next passive type with each level: Passive1 to
            // Passive2, then Passive2 to Passive3.
            switch (type)
            {
                case CARD_TYPE.Passive1:
					type = CARD_TYPE.Passive2;
					break;
                case CARD_TYPE.Passive2:
					type = CARD_TYPE.Passive3;
					break;
            }

			return true;
        }

		return false;
    }
}
