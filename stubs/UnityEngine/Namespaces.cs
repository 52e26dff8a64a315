// Stand-in for namespaces the scripts import but use nothing from: UnityEngine.Assertions and FixedPointy.
// A namespace is only seen from another assembly when it holds a type, hence one placeholder in each.

namespace UnityEngine.Assertions {
	internal static class Placeholder { }
}

namespace FixedPointy {
	internal static class Placeholder { }
}
