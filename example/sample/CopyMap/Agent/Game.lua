local Common = require("Common")

local Game = {}

function Game:OnPreload(complete, progress)
    Common.Log("preloaded")
    complete()
end

function Game:OnEnter()
    Common.Log("entered, actors: " .. #Actors)
end

function Game:OnUpdate(deltaTime)
    Common.Log("update " .. deltaTime)
end

return Game
