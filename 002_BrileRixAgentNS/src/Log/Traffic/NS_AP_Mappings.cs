namespace BrileRix.AgentNS.Log.Traffic {
}
