local Common = {}

function Common.Log(message)
    print("[Lua] " .. message)
end

return Common
