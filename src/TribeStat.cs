// The tribe's resource stats that choices can require.
public enum TribeStat { Faith, Food, Health, Respect, Wealth }
