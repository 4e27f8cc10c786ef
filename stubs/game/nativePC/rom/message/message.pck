Placeholder message pack of the game (original).
