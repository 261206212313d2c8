/*
 * Holds one player's chosen character and two weapon prefabs, stored as three text lines: two
 * Resources paths followed by the character enum name. load reads them in the same order that save
 * writes them, and save relies on a caller-supplied delegate to turn each prefab back into a path.
 */
using System.IO;
using UnityEngine;

public class PlayerInputConfig
{
	public PlayerManager.PlayerCharacterType playerCharacterType = PlayerManager.PlayerCharacterType.Bob;
	public GameObject[] weaponPrefabs = new GameObject[2];

	public delegate string getResourcePath(GameObject obj);

	public void load(TextReader reader)
	{
		weaponPrefabs[0] = (GameObject)Resources.Load(reader.ReadLine());
		weaponPrefabs[1] = (GameObject)Resources.Load(reader.ReadLine());
		// Enum.Parse throws on a name that is not a PlayerCharacterType member.
		playerCharacterType = (PlayerManager.PlayerCharacterType)PlayerManager.PlayerCharacterType.Parse(typeof(PlayerManager.PlayerCharacterType), reader.ReadLine());
	}

	public void save(TextWriter writer, getResourcePath func)
	{
		writer.WriteLine(func(weaponPrefabs[0]));
		writer.WriteLine(func(weaponPrefabs[1]));
		writer.WriteLine(playerCharacterType);
	}
}
