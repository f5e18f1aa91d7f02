using System.Collections.Generic;

public class CubeSpec
{
	public string resId;
	public string name;
	public string desc;
	public CubeSkill skill;

	public CubeSpec(string resId, string name, string desc, CubeSkill skill)
	{
		this.resId = resId;
		this.name = name;
		this.desc = desc;
		this.skill = skill;
	}

	/// <summary>
	/// One cube per skill, keyed by resId (its model is Cubes/resId). Each read makes fresh specs,
	/// so a session that changes its leader's spec leaves the next session's alone.
	/// </summary>
	public static Dictionary<string, CubeSpec> table
	{
		get
		{
			var res = new Dictionary<string, CubeSpec>();
			foreach (var spec in new[]
			{
				new CubeSpec("plain", "Plain", "Just a cube.", CubeSkill.None),
				new CubeSpec("gou01", "Twins", "Starts with its twin.", CubeSkill.Twins),
				new CubeSpec("gardener", "Gardener", "Plants a tree behind the chain.", CubeSkill.PlantTrees),
				new CubeSpec("stomper", "Stomper", "Crushes nails.", CubeSkill.NailStomper),
				new CubeSpec("boxer", "Boxer", "Shoots fists ahead.", CubeSkill.FistShooter),
				new CubeSpec("lumberjack", "Lumberjack", "Cuts the trees in its way.", CubeSkill.TreeStomper),
				new CubeSpec("builder", "Builder", "Lays logs over holes.", CubeSkill.BridgeBuilder),
				new CubeSpec("ghost", "Ghost", "Goes through trees and trunks.", CubeSkill.Ghost),
				new CubeSpec("alien", "Alien", "Comes back ahead when it dies.", CubeSkill.TimeWarp),
				new CubeSpec("screamer", "Screamer", "Its last scream clears every creature.", CubeSkill.DyingScream),
			})
				res.Add(spec.resId, spec);
			return res;
		}
	}
}
