global using PelsaVanCore = global::PelsaVan.ComponentModel.PelsaVanCore;
