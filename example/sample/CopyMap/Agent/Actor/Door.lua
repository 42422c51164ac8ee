Actors = Actors or {}
table.insert(Actors, { name = "Door" })
