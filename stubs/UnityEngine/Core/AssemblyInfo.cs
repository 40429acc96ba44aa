// Stand-in for the Unity engine: assembly attributes (the player and the tests may use the stand-in's internal hooks).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DrainPlan.Player")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DrainPlan.Tests")]
