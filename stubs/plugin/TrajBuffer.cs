// Stand-in for the host's trajectory record type. The plug-in only uses pointers to it as byte
// addresses into the Engine block, so it has no members.
internal struct TrajBuffer { }
